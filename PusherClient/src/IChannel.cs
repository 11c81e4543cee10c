using System;
using System.Linq;

namespace PusherClient
{
    /// <summary>
    /// Defines the interface for a client channel subscription.
    /// </summary>
    public interface IChannel : IDisposable
    {
        /// <summary>
        /// Occurs after the channel is subscribed on the server.
        /// </summary>
        event EventHandler<EventArgs> Opened;

        /// <summary>
        /// Occurs when an error on the channel occurs.
        /// </summary>
        event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> Error;

        /// <summary>
        /// Occurs after the channel is closed on the server.
        /// </summary>
        event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Binds an event from the subscription channel.
        /// </summary>
        /// <param name="eventName">The event name to listen for.</param>
        void Bind(string eventName, Action<EventData> action);

        /// <summary>
        /// Unbinds an event from the subscription channel.
        /// </summary>
        /// <param name="eventName">The event name to detach the event from.</param>
        void UnBind(string eventName);
    }
}
