/*
 * Wraps a Pusher error payload, or another exception, as a channel exception with a numeric code.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace PusherClient
{
    internal class PusherChannelException : ApplicationException
    {
        int _code;

        public int Code
        {
            get { return _code; }
            private set { _code = value; }
        }

        public PusherChannelException(PusherError error)
            : base(String.Format("{0}: {1}", error.Code, error.Message))
        {
            this.Code = error.Code;
        }

        public PusherChannelException(Exception ex)
            : base(ex.Message)
        {
            // Reads the code back from the "code: message" form that the other constructor builds,
            // so "4001: denied" gives 4001; no colon or a non-numeric prefix leaves the code at 0.
            if (ex.Message != null && ex.Message.Contains(":"))
                int.TryParse(ex.Message.Split(':')[0], out _code);
        }
    }

    internal class PusherError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
