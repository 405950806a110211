// Stands in for the app's web API: the server's in-memory state.
using System.Collections.Generic;
using System.Linq;

namespace ApiServer
{
    /// <summary>
    /// Device status values, as in the app's DeviceStatus.cs.
    /// </summary>
    public static class DeviceStatuses
    {
        public const int ERROR = -1;
        public const int INACTIVE = 0;
        public const int ACTIVE = 1;
        public const int DISABLED = 2;
        public const int UN_INITIALIZED = 3;
        public const int DELETED = 4;
        public const int MIGRATED = 5;
    }

    /// <summary>
    /// Everything the server holds. Requests run concurrently, so lock on the Store itself around
    /// any change (tests that change it directly should do the same).
    /// </summary>
    public class Store
    {
        public List<Country> Countries { get; } = new List<Country>();
        public List<Device> Devices { get; } = new List<Device>();
        public List<OnlineAccount> Accounts { get; } = new List<OnlineAccount>();
        public List<CreditCard> CreditCards { get; } = new List<CreditCard>();
        public List<IoT> IoTs { get; } = new List<IoT>();
        public List<SmsMessage> SmsOutbox { get; } = new List<SmsMessage>();

        /// <summary>
        /// Ids of devices whose SMS code was verified; a migration from that device uses one up.
        /// </summary>
        public HashSet<string> VerifiedDeviceIds { get; } = new HashSet<string>();

        /// <summary>
        /// First answer to each notification, by MessageId.
        /// </summary>
        public Dictionary<string, NotificationAnswer> NotificationAnswers { get; } = new Dictionary<string, NotificationAnswer>();

        public Device FindDevice(string id)
        {
            lock (this)
            {
                return Devices.FirstOrDefault(d => d.Id == id);
            }
        }
    }
}
