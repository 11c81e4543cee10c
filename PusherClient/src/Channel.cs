/*
 * Holds one named subscription: the owning Pusher hands it each message, error and close of the
 * connection. It raises Opened when the server confirms the subscription, and otherwise calls the
 * action bound to the event's name. Dispose asks the Pusher to drop it and tell the server.
 */
using System;
using System.Collections.Concurrent;
using SuperSocket.ClientEngine;

namespace PusherClient
{
    /// <summary>
    /// For internal use only. A channel subscription of a <see cref="Pusher"/> connection.
    /// </summary>
    internal class Channel : IChannel
    {
        private readonly Pusher pusher;
        private readonly ConcurrentDictionary<string, Action<EventData>> bindings = new ConcurrentDictionary<string, Action<EventData>>();

        public Channel(Pusher pusher, string name)
        {
            this.pusher = pusher;
            this.Name = name;
        }

        public readonly string Name;

        public event EventHandler<EventArgs> Opened;

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler<EventArgs> Closed;

        public void Bind(string eventName, Action<EventData> action)
        {
            // Indexing replaces any action already bound to this event name, so each name has at
            // most one handler.
            this.bindings[eventName] = action;
        }

        public void UnBind(string eventName)
        {
            this.bindings.TryRemove(eventName, out _);
        }

        public void Dispose()
        {
            this.pusher.Unsubscribe(this);
        }

        public void OnMessage(string eventName, string data)
        {
            // The confirmation is never passed to a binding, and events with no bound action are
            // dropped.
            if (eventName == "pusher_internal:subscription_succeeded")
                this.Opened?.Invoke(this, EventArgs.Empty);
            else if (this.bindings.TryGetValue(eventName, out Action<EventData> action))
                action(new EventData(this.Name, eventName, data));
        }

        public void OnError(Exception ex)
        {
            this.Error?.Invoke(this, new ErrorEventArgs(ex));
        }

        public void OnClosed()
        {
            this.Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
