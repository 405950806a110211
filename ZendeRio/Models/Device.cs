/*
 * A device record that the constructor fills from the running device: name, model, platform and OS
 * version from DeviceInfo, the local time zone id, a UTC request time, status UN_INITIALIZED and
 * an empty Token. These fields have private setters, so only the constructor sets them. Id, owner
 * details, Status and Description are left for callers to set.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZendeRio.Models
{
    public class Device
    {
        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public Device(string uuid)
        {
            Status = DeviceStatus.UN_INITIALIZED;
            Name = DeviceInfo.Name;
            UUID = uuid;
            // The "s" format writes a sortable timestamp with no zone suffix, so Z is appended to
            // mark the UtcNow value as UTC.
            RegisterReqAt = $"{DateTime.UtcNow.ToString("s")}Z";
            TimeZone = TimeZoneInfo.Local.Id;
            Data = DeviceInfo.Model;           // Device data
            Os = DeviceInfo.Platform.ToString();              // Device platform/OS
            OsVersion = DeviceInfo.VersionString;
            Token = new Token();
        }

        public string Id { get; set; }
        /// <summary>
        /// The UUID is fixed at construction; OnlineAccountService derives the request passcode
        /// from it.
        /// </summary>
        public string UUID { get; private set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public Token Token { get; set; }
        public string Name { get; private set; }
        public string Os { get; private set; }           // Device platform/OS
        public string OsVersion { get; private set; }
        public string RegisterReqAt { get; private set; }
        public string Data { get; private set; }           // Device data
        public string TimeZone { get; private set; }
        public int Status { get; set; }
        public string Description { get; set; }
    }
}
