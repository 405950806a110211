/*
 * Request body that carries a new FCM token and the time of its update request.
 */
namespace ZendeRio.Models
{
    public class UpdateFCMTokenRequest
    {
        public string Token { get; set; }
        public string UpdateTokenReqAt { get; set; }
    }
}
