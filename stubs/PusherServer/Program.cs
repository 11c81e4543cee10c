// Stand-in for the hosted channels server, on loopback, for the example and the tests: see the README.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var connections = new ConcurrentDictionary<WebSocket, ConcurrentDictionary<string, bool>>();

void Send(WebSocket socket, object message)
{
    lock (connections)
        socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, default).Wait();
}

app.UseWebSockets();
app.Map("/app/{key}", async (HttpContext context, string key) =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    if (key != app.Configuration["key"])
    {
        Send(socket, new { @event = "pusher:error", data = new { code = 4001, message = $"App key {key} not in this server" } });
        await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, null, default);
        return;
    }
    var channels = connections[socket] = new();
    var established = new { socket_id = $"{Random.Shared.Next()}.{Random.Shared.Next()}", activity_timeout = 120 };
    Send(socket, new { @event = "pusher:connection_established", data = JsonSerializer.Serialize(established) });
    var buffer = new byte[65536];
    try
    {
        WebSocketReceiveResult result;
        while ((result = await socket.ReceiveAsync(buffer, app.Lifetime.ApplicationStopping)).MessageType != WebSocketMessageType.Close)
        {
            var message = JsonNode.Parse(buffer.AsSpan(0, result.Count));
            var channel = (string)message["data"]["channel"];
            if ((string)message["event"] == "pusher:subscribe")
            {
                // Any channel is accepted, with no auth check for private or presence channels,
                // which the hosted service requires.
                channels[channel] = true;
                Send(socket, new { @event = "pusher_internal:subscription_succeeded", channel, data = "{}" });
            }
            else if ((string)message["event"] == "pusher:unsubscribe")
                channels.TryRemove(channel, out _);
        }
    }
    catch (Exception)
    {
    }
    connections.TryRemove(socket, out _);
});
// Unlike the hosted service, which rejects unsigned requests, this stub checks no signature and
// ignores the app id.
app.MapPost("/apps/{appId}/events", (Publish publish) =>
{
    foreach (var channel in publish.Channels)
        foreach (var (socket, channels) in connections)
            if (channels.ContainsKey(channel))
                Send(socket, new { @event = publish.Name, channel, data = publish.Data });
});
app.Run();

record Publish(string Name, string[] Channels, JsonElement Data);
