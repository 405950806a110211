/*
 * Pairs an SMS message id with the numeric auth code to verify.
 */
namespace ZendeRio.Models
{
    public class VerifySmsRequest
    {
        public string SmsMessageId { get; set; }
        public int AuthCode { get; set; }
    }
}
