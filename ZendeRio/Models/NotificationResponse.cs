/*
 * Reply to a notification, holding the message id, the response text and a socket id; all three
 * start as empty strings rather than null.
 */
namespace ZendeRio.Models
{
    public class NotificationResponse
    {
        public NotificationResponse()
        {
            MessageId = string.Empty;
            Response = string.Empty;
            SocketId = string.Empty;
        }

        public string MessageId { get; set; }
        public string Response { get; set; }
        public string SocketId { get; set; }
    }
}
