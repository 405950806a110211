/*
 * Static helpers for time-based passcodes, six-digit device authorization codes and notification
 * expiry. Both GetPasscode overloads create a MyMersenneTwister, pass it a uuid and date-time
 * parts, log those inputs through the platform logger, and dispose the generator in finally. On an
 * exception they log it and return an empty string. The overload without time arguments uses the
 * current UTC time with its seconds rounded down to a 15-second step. As a result, calls for the
 * same uuid within one quarter-minute hand the generator identical inputs.
 */
using AllelioCore;
using Xamarin.Forms;

namespace ZendeRio
{
    public static class Util
    {
        #region Utilities
        /// <summary>
        /// Resolved from DependencyService on each use; every GetPasscode call logs through it,
        /// both on success and on failure.
        /// </summary>
        private static IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public static string GetPasscode(string uuid)
        {
            MyMersenneTwister passcodeGenerator = null;
            try
            {
                passcodeGenerator = new MyMersenneTwister();
                var date = System.DateTime.UtcNow;
                // For example, at 12:34:47 UTC the seconds become 45, so seconds 45 through 59
                // share one value and seconds 0 through 14 map to 0.
                int secondsRounded = Util.GetRounded(date.Second, 15);
                string hashString = passcodeGenerator.Generate(uuid, date.Year, date.Month, date.Day, date.Hour, date.Minute, secondsRounded);
                platformUtil.AllelioLog("D", Constants.TAG, "Passcode generated. uuid: " + uuid
                                                                                            + " year: " + date.Year.ToString()
                                                                                            + " month: " + date.Month.ToString()
                                                                                            + " day: " + date.Day.ToString()
                                                                                            + " hour: " + date.Hour.ToString()
                                                                                            + " min: " + date.Minute.ToString()
                                                                                            + " sec: " + secondsRounded.ToString()
                                                                                            );
                return hashString;
            }
            catch (System.Exception e)
            {
                platformUtil.AllelioLog("E", Constants.TAG, e.ToString());
                return string.Empty;
            }
            finally
            {
                passcodeGenerator.Dispose();
            }
        }
        /// <summary>
        /// Uses the given time parts without any rounding, so a caller must round sec itself to
        /// match a value produced by the overload above.
        /// </summary>
        public static string GetPasscode(string uuid, int year, int month, int day, int hour, int min, int sec)
        {
            MyMersenneTwister passcodeGenerator = null;
            try
            {
                passcodeGenerator = new MyMersenneTwister();
                string hashString = passcodeGenerator.Generate(uuid, year, month, day, hour, min, sec);
                platformUtil.AllelioLog("D", Constants.TAG, "Passcode generated. uuid: " + uuid
                                                                                            + " year: " + year.ToString()
                                                                                            + " month: " + month.ToString()
                                                                                            + " day: " + day.ToString()
                                                                                            + " hour: " + hour.ToString()
                                                                                            + " min: " + min.ToString()
                                                                                            + " sec: " + sec.ToString()
                                                                                            );
                return hashString;
            }
            catch (System.Exception e)
            {
                platformUtil.AllelioLog("E", Constants.TAG, e.ToString());
                return string.Empty;
            }
            finally
            {
                passcodeGenerator.Dispose();
            }
        }

        /// <summary>
        /// Rounds down to a multiple of roundBase: num 47 with base 15 gives 47 - 2 = 45. A base
        /// that doesn't divide 60, such as 7, returns -1 instead.
        /// </summary>
        private static int GetRounded(int num, int roundBase)
        {
            if (60 % roundBase != 0) //The rounding base must divide 60 exactly without remainder
            {
                return -1;
            }
            return (num - (num % roundBase));
        }

        /// <summary>
        /// Each call draws an independent value that does not depend on the time or any uuid.
        /// </summary>
        public static int GetDeviceAuthCode()
        {
            //We generate a random number from 100000 to 999999 with a cryptographic random number generator. min is inclusive, max is exclusive.
            return System.Security.Cryptography.RandomNumberGenerator.GetInt32(100000, 999999);
        }

        /// <summary>
        /// notificationTimeUTC is read as DateTime ticks, which are 100-nanosecond units. A message
        /// counts as fresh while its age is under NOTIFICATION_EXPIRY_SECONDS, which is 60. Sent 30
        /// seconds ago, it gives false; 60 or more seconds ago, it gives true. A timestamp ahead of
        /// now gives a negative age and therefore false.
        /// </summary>
        public static bool MessageExpired(long notificationTimeUTC)
        {
            long nowTicks = System.DateTime.UtcNow.Ticks;
            if (System.TimeSpan.FromTicks(nowTicks).TotalSeconds - System.TimeSpan.FromTicks(notificationTimeUTC).TotalSeconds < Constants.NOTIFICATION_EXPIRY_SECONDS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }

}
