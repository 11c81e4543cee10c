namespace PusherClient
{
    /// <summary>
    /// Contains the data of a Pusher event.
    /// </summary>
    public class EventData
    {
        /// <summary>
        /// Gets the name of the channel being subscribed to.
        /// </summary>
        public string ChannelName
        {
            get;
            // Values are set once by the internal constructor, so an event's data cannot be
            // changed after it is handed to handlers.
            private set;
        }

        /// <summary>
        /// Gets the name of the event being fired.
        /// </summary>
        public string EventName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the contents of the message for the event.
        /// </summary>
        public string Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="channelName">The name of the channel the event is targeted for.</param>
        /// <param name="eventName">The name of the event to fire.</param>
        /// <param name="message">The JSON message components.</param>
        internal EventData(string channelName, string eventName, string message)
        {
            // Values are stored as given, with no null checks; a null channel, event name or
            // message passes through unchanged.
            this.ChannelName = channelName;
            this.EventName = eventName;
            // Message stays a raw JSON string, and handlers must parse it themselves.
            this.Message = message;
        }
    }
}
