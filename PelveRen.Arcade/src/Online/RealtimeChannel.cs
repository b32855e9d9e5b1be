using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace PelveRen.Arcade.Online;

/// <summary>
/// One Phoenix-v1 WebSocket to a Supabase Realtime channel, running on a background
/// thread. Heartbeat, reconnect and the join handshake are handled here; callers
/// just Broadcast and TryReceive.
/// </summary>
public sealed class RealtimeChannel : IDisposable
{
    private readonly Uri _url;
    private readonly string _topic;
    private readonly CancellationTokenSource _stop = new();
    private readonly ConcurrentQueue<string> _outgoing = new();
    private readonly ConcurrentQueue<(string Event, JsonElement Payload)> _incoming = new();
    private readonly SemaphoreSlim _wake = new(0);
    /// <summary>
    /// Incremented with Interlocked because Broadcast runs on the game thread while the loop builds
    /// joins and heartbeats in the background.
    /// </summary>
    private int _ref;

    public bool Connected { get; private set; }

    public RealtimeChannel(string supabaseUrl, string key, string channel, bool connect = true)
    {
        // The trailing slash is trimmed so the path below doesn't start with "//".
        var ws = supabaseUrl.TrimEnd('/').Replace("https://", "wss://").Replace("http://", "ws://");
        _url   = new Uri($"{ws}/realtime/v1/websocket?apikey={Uri.EscapeDataString(key)}&vsn=1.0.0");
        _topic = "realtime:" + channel;
        // connect = false only builds the messages and never opens a socket.
        if (connect) Task.Run(RunAsync);
    }

    public void Broadcast(string @event, object payload)
    {
        // Keep the queue short: when it backs up, the oldest message goes.
        if (_outgoing.Count > 20) _outgoing.TryDequeue(out _);
        _outgoing.Enqueue(Message("broadcast", new { type = "broadcast", @event, payload }));
        // Wakes the send loop now instead of after its 500 ms wait.
        _wake.Release();
    }

    /// <summary>One received broadcast, raw - the game decides what to do with those.</summary>
    public bool TryReceive(out string @event, out JsonElement payload)
    {
        if (_incoming.TryDequeue(out var message)) { @event = message.Event; payload = message.Payload; return true; }
        @event = ""; payload = default; return false;
    }

    /// <summary>Any Phoenix push is addressed to a topic: heartbeats live on the shared
    /// "phoenix" topic and must not claim the ride's topic.</summary>
    private string Message(string @event, object payload) => JsonSerializer.Serialize(new
    {
        topic   = @event == "heartbeat" ? "phoenix" : _topic,
        @event,
        payload,
        @ref    = Interlocked.Increment(ref _ref).ToString(),
    });

    private async Task RunAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            // A fresh socket on every attempt, since a ClientWebSocket cannot be connected a
            // second time.
            using var ws = new ClientWebSocket();
            try
            {
                await ws.ConnectAsync(_url, _stop.Token).ConfigureAwait(false);

                // The join goes out before any queued broadcast. self = false tells the server not
                // to echo our own broadcasts back.
                await SendAsync(ws, Message("phx_join", new
                {
                    config = new { broadcast = new { self = false, ack = false }, presence = new { key = "" } },
                })).ConfigureAwait(false);
                // Set once the join is sent, not once the server replies to it.
                Connected = true;

                // Runs alongside the send loop. When it ends on a close or an error, the send loop
                // below stops too.
                var receive  = ReceiveAsync(ws);
                var heartbeat = DateTime.UtcNow + HeartbeatEvery;

                while (!_stop.IsCancellationRequested && ws.State == WebSocketState.Open && !receive.IsCompleted)
                {
                    // Waking at least every 500 ms lets the heartbeat go out on time even when
                    // nothing is being sent.
                    await _wake.WaitAsync(TimeSpan.FromMilliseconds(500), _stop.Token).ConfigureAwait(false);
                    while (_outgoing.TryDequeue(out var text)) await SendAsync(ws, text).ConfigureAwait(false);
                    if (DateTime.UtcNow > heartbeat)
                    {
                        await SendAsync(ws, Message("heartbeat", new { })).ConfigureAwait(false);
                        heartbeat = DateTime.UtcNow + HeartbeatEvery;
                    }
                }
            }
            catch (Exception) when (!_stop.IsCancellationRequested)
            {
            }
            catch (OperationCanceledException)
            {
                break;
            }

            // Reached after any failure or close. Queued outgoing messages stay queued and go out
            // on the next connection, two seconds later.
            Connected = false;
            try { await Task.Delay(2000, _stop.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }
    }

    private Task SendAsync(ClientWebSocket ws, string text)
        => ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, _stop.Token);

    private async Task ReceiveAsync(ClientWebSocket ws)
    {
        var buffer  = new byte[16 * 1024];
        using var message = new MemoryStream();

        while (ws.State == WebSocketState.Open && !_stop.IsCancellationRequested)
        {
            var result = await ws.ReceiveAsync(buffer, _stop.Token).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close) break;
            // A message can arrive in several frames: they are gathered until EndOfMessage,
            // whatever its total size.
            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;

            Handle(message.ToArray());
            message.SetLength(0);
        }
    }

    private void Handle(byte[] data)
    {
        try
        {
            using var doc = JsonDocument.Parse(data);
            var root = doc.RootElement;
            // Join replies and anything else that is not a broadcast are ignored.
            if (root.GetProperty("event").GetString() != "broadcast") return;

            // The inner payload is cloned below because the document is disposed when this method
            // returns.
            var payload = root.GetProperty("payload");
            // Cap the queue in case nobody is draining it.
            if (_incoming.Count < 2_000)
                _incoming.Enqueue((payload.GetProperty("event").GetString() ?? "", payload.GetProperty("payload").Clone()));
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException) { }
    }

    /// <summary>Hands every queued outgoing message straight to another channel, as if
    /// it had come over the wire. Returns how many were delivered.</summary>
    public int DeliverTo(RealtimeChannel other)
    {
        int count = 0;
        while (_outgoing.TryDequeue(out var text))
        {
            // Each queued text is already a full "broadcast" frame, so Handle takes it exactly as
            // if it came off the socket.
            other.Handle(Encoding.UTF8.GetBytes(text));
            count++;
        }
        return count;
    }

    private static readonly TimeSpan HeartbeatEvery = TimeSpan.FromSeconds(25);

    /// <summary>
    /// The background loop stops at its next await on the cancelled token.
    /// </summary>
    public void Dispose() { _stop.Cancel(); Connected = false; }
}
