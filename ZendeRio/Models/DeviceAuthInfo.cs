/*
 * Pairs a device id with a numeric auth code and the time the code expires.
 */
using System;
namespace ZendeRio.Models
{
    public class DeviceAuthInfo
    {
        public string DeviceId { get; set; }
        public int AuthCode { get; set; }
        public DateTime AuthCodeExpiry { get; set; }
    }
}
