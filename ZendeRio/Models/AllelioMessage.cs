/*
 * Defines the two notification kinds and a message record that carries delivery metadata, display
 * text and a map of extra string values.
 */
using System.Collections.Generic;

namespace ZendeRio.Models
{
    public enum NotificationType
    {
        Login,
        CreditCard
    }

    public class AllelioMessage
    {
        public AllelioMessage()
        {
            // Data starts as an empty dictionary, so key lookups on a new message need no null
            // check unless a caller later assigns null.
            Data = new Dictionary<string, string>();
        }

        public string MessageId { get; set; }
        public string MessageType { get; set; }
        public int Priority { get; set; }
        public long SentTime { get; set; }
        public string To { get; set; }
        public string From { get; set; }
        public string Body { get; set; }
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
