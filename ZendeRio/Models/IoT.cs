/*
 * An IoT asset whose name and MAC address start empty. Equality and hashing use only Id and
 * MacAddress, and every instance shows the same fixed logo image.
 */
using System;
using System.Collections.Generic;

namespace ZendeRio.Models
{
    public class IoT : Asset, IEquatable<IoT>
    {
        public IoT() : base(AssetType.IoT)
        {
            Name = string.Empty;
            MacAddress = string.Empty;
        }
        
        public string Name { get; set; }
        public string MacAddress { get; set; }

        public override bool Equals(object obj)
        {
            // Anything that is not an IoT becomes null through the as cast and compares unequal.
            return Equals(obj as IoT);
        }

        public bool Equals(IoT other)
        {
            // Name and Description are ignored, so a renamed device stays equal to its earlier
            // copy as long as its id and MAC match.
            return other != null &&
                   Id == other.Id &&
                   MacAddress == other.MacAddress;
        }

        public override int GetHashCode()
        {
            var hashCode = -8853288;
            // Hashes the same two fields as Equals, so equal objects hash alike; a null Id hashes
            // as 0 through the default comparer.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MacAddress);
            return hashCode;
        }

        public override string ToString()
        {
            // A device named Thermostat gives "IoT: Thermostat" here and "IoT - Thermostat" from
            // GetDisplayText.
            return Type.ToString() + ": " + Name;
        }

        public override string GetDisplayText()
        {
            return $"{Type} - {Name}";
        }

        public override string GetImageUri()
        {
            // The URL is a constant, so the image does not depend on any field.
            return "https://www.vendor.example/images/iot_logo_64.png";
        }
    }
}
