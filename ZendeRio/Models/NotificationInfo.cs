/*
 * Defines allow and reject answers, plus a record of a notification's kind, its detail and the
 * user's answer.
 */
namespace ZendeRio.Models
{
    public enum Response
    {
        Allow,
        Reject
    }

    public class NotificationInfo
    {
        public NotificationType Id { get; set; }
        public string Detail { get; set; }
        public Response UserResponse { get; set; }
    }
}
