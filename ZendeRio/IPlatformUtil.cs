/*
 * Platform hooks for logging with a level and tag, and for reading the app version.
 */
namespace ZendeRio
{
    public interface IPlatformUtil
    {
        void AllelioLog(string level, string tag, string message);

        string AppVersion();
    }
}
