/*
 * Keeps one WebSocket connection and a table of channels by name, sending a subscribe message for
 * each channel and routing each incoming message to the channel it names. A subscription made
 * before the server's connection_established message only records the channel; that message then
 * stores the socket id and subscribes every recorded channel. Server errors and socket errors
 * reach every channel's Error, and the socket closing reaches every channel's Closed. The socket
 * connects through SocketConnector.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace PusherClient
{
    /// <summary>
    /// A connection to the server, which hands its messages on to the subscribed channels.
    /// </summary>
    public class Pusher : IPusher
    {
        private readonly WebSocket socket;
        private readonly ConcurrentDictionary<string, Channel> channels = new ConcurrentDictionary<string, Channel>();
        /// <summary>
        /// Stays null until connection_established arrives, and Subscribe reads it to decide
        /// whether to send at once.
        /// </summary>
        private string socketId;

        /// <summary>
        /// Opens the connection at once.
        /// </summary>
        /// <param name="appKey">The application key.</param>
        /// <param name="urlTemplate">The WebSocket URL; "{0}" is filled with the application key.</param>
        public Pusher(string appKey, string urlTemplate)
        {
            this.socket = new WebSocket(String.Format(urlTemplate, appKey));
            this.socket.Proxy = new SocketConnector();
            this.socket.MessageReceived += this.socket_MessageReceived;
            // The engine wraps a failure in its own exception, so the inner one is passed on when
            // present, giving channels the underlying message.
            this.socket.Error += (sender, e) => this.ForEachChannel(c => c.OnError(new PusherChannelException(e.Exception.InnerException ?? e.Exception)));
            this.socket.Closed += (sender, e) => this.ForEachChannel(c => c.OnClosed());
            this.socket.Open();
        }

        /// <inheritdoc/>
        public IChannel Subscribe(string channelName)
        {
            Channel channel = new Channel(this, channelName);
            // The lock is shared with the connection_established handling, so a channel added
            // meanwhile is subscribed exactly once: either the loop there sees it in the table, or
            // socketId is already set here.
            lock (this.channels)
            {
                this.channels[channelName] = channel;
                if (this.socketId != null)
                    this.Send(new PusherSubscribeMessage(channelName));
            }
            return channel;
        }

        internal void Unsubscribe(Channel channel)
        {
            this.channels.TryRemove(channel.Name, out _);
            this.Send(new PusherMessage("pusher:unsubscribe", new { channel = channel.Name }));
        }

        private void Send(PusherMessage message)
        {
            this.socket.Send(JsonConvert.SerializeObject(message));
        }

        private void ForEachChannel(Action<Channel> action)
        {
            foreach (Channel channel in this.channels.Values)
                action(channel);
        }

        private void socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            JObject json = JObject.Parse(e.Message);
            PusherMessage message = json.ToObject<PusherMessage>();
            // Data may arrive as a JSON string or as an object. A string is used as it stands and
            // anything else is serialized back, so the object {"n":2} becomes the text {"n":2}.
            string data = message.Data as string ?? JsonConvert.SerializeObject(message.Data);

            if (message.EventType == "pusher:connection_established")
            {
                lock (this.channels)
                {
                    this.socketId = JsonConvert.DeserializeObject<PusherSocketId>(data).SocketId;
                    foreach (string channelName in this.channels.Keys)
                        this.Send(new PusherSubscribeMessage(channelName));
                }
            }
            else if (message.EventType == "pusher:error")
            {
                PusherError error = JsonConvert.DeserializeObject<PusherError>(data);
                this.ForEachChannel(c => c.OnError(new PusherChannelException(error)));
            }
            else if (this.channels.TryGetValue((string)json["channel"] ?? "", out Channel channel))
                channel.OnMessage(message.EventType, data);
        }
    }

    /// <summary>
    /// For internal use only. Connects the socket, as the engine's own connect loses one made at once (on loopback); the
    /// engine hands a failure on inside an exception of its own.
    /// </summary>
    internal class SocketConnector : IProxyConnector
    {
        public event EventHandler<ProxyEventArgs> Completed;

        public void Connect(EndPoint remoteEndPoint)
        {
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = remoteEndPoint;
            e.Completed += (sender, args) => this.OnConnected(args);
            // ConnectAsync returns false when it finished synchronously, and Completed is then not
            // raised, so the result is handed on from the thread pool instead.
            if (!Socket.ConnectAsync(SocketType.Stream, ProtocolType.Tcp, e))
                ThreadPool.QueueUserWorkItem(state => this.OnConnected(e));
        }

        private void OnConnected(SocketAsyncEventArgs e)
        {
            // A failure is reported as a SocketException built from the socket error code.
            this.Completed(this, e.SocketError == SocketError.Success ? new ProxyEventArgs(e.ConnectSocket) : new ProxyEventArgs(new SocketException((int)e.SocketError)));
        }
    }
}
