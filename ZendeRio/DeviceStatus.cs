/*
 * Defines the integer status codes the server can return for a device, running from -1 through 5,
 * and a check that an integer is one of them.
 */
namespace ZendeRio
{
    //Singular status values returned by server for a device
    public static class DeviceStatus
    {
        public static readonly int ERROR = -1;
        public static readonly int INACTIVE = 0;
        public static readonly int ACTIVE = 1;
        public static readonly int DISABLED = 2;
        public static readonly int UN_INITIALIZED = 3;
        public static readonly int DELETED = 4;
        public static readonly int MIGRATED = 5;

        /// <summary>
        /// Compares the value against each constant in turn: 3 gives true, while 6 or -2 give
        /// false.
        /// </summary>
        public static bool IsValidStatus(int status)
        {
            return
                status == ERROR || 
                status == INACTIVE ||
                status == ACTIVE ||
                status == DISABLED ||
                status == UN_INITIALIZED ||
                status == DELETED ||
                status == MIGRATED;
        }

    }
}
