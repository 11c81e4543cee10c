/*
 * Console program that subscribes to one event on one channel through a Pusher client and prints a
 * line when the channel opens, closes, reports an error or receives that event. It builds the
 * client from command-line arguments or defaults, attaches the handlers, then blocks on console
 * input while the handlers print.
 */
using System;
using SuperSocket.ClientEngine;

namespace PusherClient.Example
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Positional arguments: app key, channel, event, URL template. Each missing trailing argument falls
            // back to its placeholder, so running with no arguments subscribes with a literal
            // placeholder key.
            string appKey = args.Length > 0 ? args[0] : "YOUR_APP_KEY";
            string channelName = args.Length > 1 ? args[1] : "my-channel";
            string eventName = args.Length > 2 ? args[2] : "my-event";
            string urlTemplate = args.Length > 3 ? args[3] : "ws://ws.pusherapp.com/app/{0}?protocol=5&client=js&version=1.12.1&flash=false";

            Console.WriteLine("Example usage: PusherClient.Example.exe YOUR_APP_KEY my-channel my-event");
            Console.WriteLine("Subscribing to app key '{0}', channel '{1}', event '{2}'", appKey, channelName, eventName);

            IPusher pusher = new Pusher(appKey, urlTemplate);

            IChannel channel = pusher.Subscribe(channelName);
            channel.Opened += delegate(object sender, EventArgs e)
            {
                Console.WriteLine("Connection opened");
            };
            channel.Closed += delegate(object sender, EventArgs e)
            {
                Console.WriteLine("Connection closed");
            };
            channel.Error += channel_Error;
            // The callback prints only the Message of each event whose name matches eventName.
            channel.Bind(eventName, delegate(EventData data)
            {
                Console.WriteLine("An event was triggered with message: " + data.Message);
            });

            Console.WriteLine("Press any key to exit");
            // Blocking here keeps Main from returning while the handlers run; the program waits
            // for a whole line, so it exits on Enter.
            Console.ReadLine();
        }

        /// <summary>
        /// Prints only the wrapped exception's message and ignores the sender.
        /// </summary>
        private static void channel_Error(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("An error occured: " + e.Exception.Message);
        }
    }
}
