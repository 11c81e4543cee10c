using Newtonsoft.Json;

namespace PusherClient
{
    /// <summary>
    /// For internal use only. Used to deserialize messages into an object.
    /// </summary>
    internal class PusherMessage
    {
        [JsonProperty("event")]
        public string EventType { get; set; }

        /// <summary>
        /// Typed as object so the same class can carry either a JSON string or a nested object such
        /// as the subscribe payload.
        /// </summary>
        [JsonProperty("data")]
        public object Data { get; set; }

        /// <summary>
        /// Parameterless constructor lets Json.NET create the instance when reading incoming
        /// messages.
        /// </summary>
        public PusherMessage() { }

        public PusherMessage(string eventType, object data)
        {
            this.EventType = eventType;
            this.Data = data;
        }
    }

    /// <summary>
    /// Used to subscribe to a channel (including private channels).
    /// </summary>
    internal class PusherSubscribeMessage : PusherMessage
    {
        /// <summary>
        /// The anonymous object serializes as {"channel": name}, which becomes the "data" field of
        /// the subscribe message.
        /// </summary>
        public PusherSubscribeMessage(string channel)
            : base("pusher:subscribe", new { channel })
        {

        }
    }

    /// <summary>
    /// For internal use only. Used to deserialize socket_id when it's wrapped in a messages encoded to be sent over the socket.
    /// </summary>
    internal class PusherSocketId
    {
        /// <summary>
        /// Maps the "socket_id" JSON key to a .NET property name.
        /// </summary>
        [JsonProperty("socket_id")]
        public string SocketId { get; set; }
    }
}
