/*
 * Holds a push token value and the time its update was requested.
 */
namespace ZendeRio.Models
{
    public class Token
    {
        public string Value { get; set; }
        public string UpdateTokenReqAt { get; set; }
    }
}
