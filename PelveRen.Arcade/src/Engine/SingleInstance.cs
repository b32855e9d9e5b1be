using System.IO.Pipes;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// One copy of the game per user, handing an extra copy's messages to the copy already running
/// rather than opening a second window of the same saves.
/// </summary>
/// <remarks>Named by the user, so nobody else reaches it. Silent when it cannot start: a second game is an
/// inconvenience, not a failure.</remarks>
public static class SingleInstance
{
    /// <summary>
    /// The user name in the pipe name keeps each user's copy separate.
    /// </summary>
    private static string Name => "FitRace-" + Environment.UserName;

    /// <summary>
    /// Deliver this process's messages to the running copy, if any.
    /// </summary>
    /// <returns>True when somebody was listening, so a second window is not wanted.</returns>
    public static bool HandOver(IReadOnlyList<string> messages)
    {
        // With no messages a running copy is still asked, so a plain second launch opens no window.
        try
        {
            using var pipe = new NamedPipeClientStream(".", Name, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Waits up to 500 ms for a listener.
            pipe.Connect(timeout: 500);
            // Disposed before the pipe, which flushes the lines into it.
            using var writer = new StreamWriter(pipe);
            foreach (var message in messages) writer.WriteLine(message);
            return true;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException or UnauthorizedAccessException)
        {
            return false; //  nobody listening: this one is the instance
        }
    }

    /// <summary>
    /// Start listening for copies that find us running.
    /// </summary>
    public static void Listen(Action<string> received) => new Thread(() =>
    {
        var failures = 0; //  five failures in a row stop the loop rather than spinning
        while (failures < 5)
            try
            {
                // One connection at a time. Between clients no server exists until this line runs
                // again, so a connect in that window waits or times out.
                using var pipe = new NamedPipeServerStream(Name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly);
                pipe.WaitForConnection();
                using var reader = new StreamReader(pipe);
                // Blank and overlong lines are ignored.
                for (string? line; (line = reader.ReadLine()) is not null;)
                    if (line.Length is > 0 and < 4096) received(line);
                // A served client resets the count, so only consecutive failures stop the loop.
                failures = 0;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Net.Sockets.SocketException)
            {
                failures++;
                // After five failures in a row, about 5 seconds, the thread ends and later copies
                // no longer hand over.
                Thread.Sleep(1000);
            }
    })
    { IsBackground = true, Name = "FitRace hand-over" }.Start();
}
