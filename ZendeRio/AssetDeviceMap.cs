/*
 * Declares the three asset kinds and a record that links one asset id to one device id.
 */
namespace ZendeRio
{
    public enum AssetType
    {
        Login,
        CreditCard,
        IoT
    }
}

namespace ZendeRio.Models
{
    public class AssetDeviceMap
    {
        public string Id { get; set; }
        public string AssetId { get; set; }
        public string DeviceId { get; set; }
    }
}
