/*
 * Launch options: the API URL, the release type, and a debug-logging flag that the constructor
 * sets to false.
 */
namespace ZendeRio.Models
{
    public class LaunchSettings
    {
        public LaunchSettings()
        {
            LogDebug = false;
        }
        
        public string ApiUrl { get; set; }
        public string ReleaseType { get; set; }
        public bool LogDebug { get; set; }
    }
}
