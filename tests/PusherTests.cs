/*
 * Starts the PusherServer app on a free loopback port for each test, connects Pusher clients to it
 * and checks the events they raise. Every handler records a line of text in a shared queue, and
 * Next takes these lines in order. Each test asserts on the sequence of opened, closed, error and
 * bound-event lines, and events are published through the server's HTTP endpoint.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using PusherClient;
using Xunit;

public class PusherTests : IDisposable
{
    private readonly Process server;
    private readonly string host;
    private readonly BlockingCollection<string> seen = new BlockingCollection<string>();

    public PusherTests()
    {
        // Port 0 lets the server pick a free port, and the loop reads its output until it prints
        // the address it listens on.
        this.server = Process.Start(new ProcessStartInfo("dotnet", AppContext.BaseDirectory + "PusherServer.dll --urls http://127.0.0.1:0 --key key") { RedirectStandardOutput = true });
        string line;
        while (!(line = this.server.StandardOutput.ReadLine()).Contains("listening on: "))
        {
        }
        this.host = line.Substring(line.IndexOf("127.0.0.1"));
    }

    public void Dispose()
    {
        this.server.Kill();
    }

    [Fact]
    public void OpensChannelsSubscribedBeforeAndAfterTheConnectionIsEstablished()
    {
        IPusher pusher = this.Connect("key");
        // Channel b is subscribed from a's Opened handler, so after the connection is established,
        // which covers the path in Subscribe that sends at once.
        this.Subscribe(pusher, "a").Opened += (s, e) => this.Subscribe(pusher, "b");
        Assert.Equal("opened a", this.Next());
        Assert.Equal("opened b", this.Next());
    }

    [Fact]
    public void HandsOnABoundEventWithItsDataAsJsonText()
    {
        this.Subscribe(this.Connect("key"), "a", "e");
        this.Next();
        // The first data is a JSON string holding JSON text and the second is a JSON object; both
        // must reach the binding as the same text.
        this.Publish("a", "e", "\"{\\\"n\\\":1}\"");
        this.Publish("a", "e", "{\"n\":2}");
        Assert.Equal("a e {\"n\":1}", this.Next());
        Assert.Equal("a e {\"n\":2}", this.Next());
    }

    [Fact]
    public void UnBoundEventIsNoLongerHandedOn()
    {
        IChannel channel = this.Subscribe(this.Connect("key"), "a", "e", "f");
        this.Next();
        channel.UnBind("e");
        this.Publish("a", "e", "1");
        this.Publish("a", "f", "2");
        Assert.Equal("a f 2", this.Next());
    }

    [Fact]
    public void ErrorsOfTheServerAndOfTheSocketRaiseErrorThenClosed()
    {
        this.Subscribe(this.Connect("wrong"), "a");
        // An unknown key gives a server error first and then the close, while a wrong path fails
        // the handshake and reaches Error through the socket.
        Assert.Equal("error 4001: App key wrong not in this server", this.Next());
        Assert.Equal("closed a", this.Next());
        this.Subscribe(this.Connect("key", "/nowhere"), "b");
        Assert.Equal("error HTTP/1.1 404 Not Found", this.Next());
        Assert.Equal("closed b", this.Next());
    }

    [Fact]
    public void StoppingTheServerClosesTheChannel()
    {
        this.Subscribe(this.Connect("key"), "a");
        this.Next();
        this.server.Kill();
        Assert.Equal("closed a", this.Next());
    }

    [Fact]
    public void DisposedChannelGetsNoMoreEvents()
    {
        IPusher pusher = this.Connect("key");
        IChannel channel = this.Subscribe(pusher, "a", "e");
        this.Subscribe(pusher, "b", "e");
        this.Next();
        this.Next();
        channel.Dispose();
        this.Publish("a", "e", "1");
        this.Publish("b", "e", "2");
        Assert.Equal("b e 2", this.Next());
    }

    private IPusher Connect(string key, string path = "/app/{0}?protocol=5")
    {
        return new Pusher(key, "ws://" + this.host + path);
    }

    private IChannel Subscribe(IPusher pusher, string channelName, params string[] eventNames)
    {
        IChannel channel = pusher.Subscribe(channelName);
        channel.Opened += (s, e) => this.seen.Add("opened " + channelName);
        channel.Closed += (s, e) => this.seen.Add("closed " + channelName);
        channel.Error += (s, e) => this.seen.Add("error " + e.Exception.Message);
        foreach (string eventName in eventNames)
            channel.Bind(eventName, d => this.seen.Add($"{d.ChannelName} {d.EventName} {d.Message}"));
        return channel;
    }

    private string Next()
    {
        // Waits up to ten seconds for the next line, failing the test if none comes.
        Assert.True(this.seen.TryTake(out string item, 10000));
        return item;
    }

    private void Publish(string channelName, string eventName, string data)
    {
        // Data is inserted unquoted, so callers pass JSON text.
        string body = $"{{\"name\":\"{eventName}\",\"channels\":[\"{channelName}\"],\"data\":{data}}}";
        new HttpClient().PostAsync("http://" + this.host + "/apps/1/events", new StringContent(body, null, "application/json")).Result.EnsureSuccessStatusCode();
    }
}
