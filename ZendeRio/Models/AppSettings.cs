/*
 * Holds a single setting, the base API URL, as a settable string.
 */
namespace ZendeRio.Models
{
    public class AppSettings
    {
        public string ApiUrl { get; set; }
    }
}
