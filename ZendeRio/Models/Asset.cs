/*
 * Base for stored assets: the constructor fixes the asset kind, starts it inactive with an empty
 * description, and DisplayText and ImageUri defer to virtual methods that subclasses override.
 */
using System;
namespace ZendeRio.Models
{
    public class Asset
    {
        public Asset(AssetType type)
        {
            Type = type;
            IsActive = false;
            Description = string.Empty;
        }
        
        public string Id { get; set; }
        /// <summary>
        /// The setter is private, so only the constructor sets Type; each subclass passes its kind
        /// through base(...).
        /// </summary>
        public AssetType Type { get; private set; }
        public bool IsActive { get; set; }
        public string Description { get; set; }
        public string DisplayText { get { return GetDisplayText(); } }
        public string ImageUri { get { return GetImageUri(); } }

        /// <summary>
        /// The base version returns an empty string, so an Asset built directly shows no text.
        /// </summary>
        public virtual string GetDisplayText()
        {
            return string.Empty;
        }

        public virtual string GetImageUri()
        {
            return string.Empty;
        }
    }
}
