namespace PusherClient
{
    /// <summary>
    /// Defines the interface for a client connection to the server.
    /// </summary>
    public interface IPusher
    {
        /// <summary>
        /// Subscribes to a channel; the subscription is sent once the connection is established.
        /// </summary>
        /// <param name="channelName">The name of the channel to subscribe to.</param>
        IChannel Subscribe(string channelName);
    }
}
