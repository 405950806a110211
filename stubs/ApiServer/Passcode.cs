// Stands in for the app's web API: checks the passcode that every route carries.
using System;

using AllelioCore;

namespace ApiServer
{
    /// <summary>
    /// Same passcode as the app's Util.GetPasscode: the UUID and the UTC time with its seconds
    /// rounded down to a 15-second step. The current and the previous step are accepted.
    /// </summary>
    public static class Passcode
    {
        public static string Create(string uuid, DateTime utc)
        {
            using (MyMersenneTwister generator = new MyMersenneTwister())
            {
                return generator.Generate(uuid, utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, utc.Second - utc.Second % 15);
            }
        }

        public static bool IsValid(string uuid, string passcode)
        {
            DateTime now = DateTime.UtcNow;
            return passcode == Create(uuid, now) || passcode == Create(uuid, now.AddSeconds(-15));
        }
    }
}
