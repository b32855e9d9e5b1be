// Stands in for the game's realtime socket: Phoenix v1 JSON frames at /realtime/v1/websocket, each broadcast relayed to the channel's other sockets.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelveRen.GameServer;

/// <summary>
/// Each accepted socket becomes a Peer, held in a shared set until its receive loop ends. Whole
/// frames go to Handle, which answers heartbeats, records joins and leaves per topic, and passes
/// broadcasts on to every peer joined to that topic. Each Peer's semaphore keeps its sends one at a
/// time.
/// </summary>
sealed class Realtime
{
    /// <summary>How a socket joined a topic: whether it hears its own broadcasts, and whether they are acknowledged.</summary>
    sealed record Joined(bool Self, bool Ack);

    /// <summary>One connected socket and the topics it joined; sends go one at a time.</summary>
    sealed class Peer(WebSocket socket)
    {
        public readonly ConcurrentDictionary<string, Joined> Topics = new();
        readonly SemaphoreSlim _sending = new(1, 1);

        public async Task Send(JsonObject frame)
        {
            var text = Encoding.UTF8.GetBytes(frame.ToJsonString());
            await _sending.WaitAsync();
            try
            {
                if (socket.State == WebSocketState.Open)
                    await socket.SendAsync(text, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException or OperationCanceledException) { }
            finally { _sending.Release(); }
        }
    }

    readonly ConcurrentDictionary<Peer, byte> _peers = new();

    public async Task Serve(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
        // Any non-empty apikey is let in here, unlike Supabase Realtime, which turns away a key it
        // cannot verify.
        if (string.IsNullOrEmpty(context.Request.Query["apikey"])) { context.Response.StatusCode = 401; return; }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var peer = new Peer(socket);
        _peers[peer] = 0;
        try
        {
            var buffer = new byte[16 * 1024];
            using var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close) break;
                // A frame can come in pieces: they are gathered up to its end.
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                await Handle(peer, message.ToArray());
                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        finally { _peers.TryRemove(peer, out _); }
    }

    async Task Handle(Peer peer, byte[] data)
    {
        try
        {
            var frame = JsonNode.Parse(data)!.AsObject();
            var topic = (string?)frame["topic"] ?? "";
            var reference = frame["ref"]?.DeepClone();
            switch ((string?)frame["event"])
            {
                case "heartbeat":
                    await peer.Send(Reply("phoenix", reference, "ok"));
                    break;
                case "phx_join":
                    var config = frame["payload"]?["config"]?["broadcast"];
                    peer.Topics[topic] = new Joined((bool?)config?["self"] ?? false, (bool?)config?["ack"] ?? false);
                    await peer.Send(Reply(topic, reference, "ok"));
                    break;
                case "phx_leave":
                    peer.Topics.TryRemove(topic, out _);
                    await peer.Send(Reply(topic, reference, "ok"));
                    break;
                case "broadcast" when peer.Topics.TryGetValue(topic, out var joined):
                    foreach (var other in _peers.Keys)
                        if (other.Topics.ContainsKey(topic) && (other != peer || joined.Self))
                            await other.Send(new JsonObject
                            {
                                ["topic"] = topic, ["event"] = "broadcast", ["payload"] = frame["payload"]?.DeepClone(), ["ref"] = null,
                            });
                    if (joined.Ack) await peer.Send(Reply(topic, reference, "ok"));
                    break;
                case "broadcast":
                    await peer.Send(Reply(topic, reference, "error", "unmatched topic"));
                    break;
            }
        }
        // A frame that isn't a Phoenix message is let go.
        catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException or NullReferenceException) { }
    }

    static JsonObject Reply(string topic, JsonNode? reference, string status, string? reason = null) => new()
    {
        ["topic"] = topic, ["event"] = "phx_reply", ["ref"] = reference,
        ["payload"] = new JsonObject { ["status"] = status, ["response"] = reason is null ? new JsonObject() : new JsonObject { ["reason"] = reason } },
    };
}
