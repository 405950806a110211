/*
 * A login asset holding owner names, a username and a merchant site, all starting empty. Equality
 * and hashing use Id, Username and MerchantSite, and the image is a favicon looked up by the
 * merchant site.
 */
using System;
using System.Collections.Generic;

namespace ZendeRio.Models
{
    public class OnlineAccount : Asset, IEquatable<OnlineAccount>
    {
        public OnlineAccount() : base(AssetType.Login)
        { 
            FirstName = string.Empty;
            LastName = string.Empty;
            Username = string.Empty;
            MerchantSite = string.Empty;
        }
        
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string MerchantSite { get; set; }

        public override bool Equals(object obj)
        {
            // Anything that is not an OnlineAccount becomes null through the as cast and compares
            // unequal.
            return Equals(obj as OnlineAccount);
        }

        public bool Equals(OnlineAccount other)
        {
            // Names and description are ignored, so two accounts with the same id, username and
            // site are equal even when their owner names differ.
            return other != null &&
                   Id == other.Id &&
                   Username == other.Username &&
                   MerchantSite == other.MerchantSite;
        }

        public override int GetHashCode()
        {
            var hashCode = -2058447329;
            // Uses the same three fields as Equals, so equal accounts hash alike; null fields hash
            // as 0 and overflow wraps in the default unchecked context.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MerchantSite);
            return hashCode;
        }

        public override string ToString()
        {
            // Site example.com with username user1 gives "Login: example.com/user1" here, while
            // GetDisplayText shows only "Login - user1".
            return Type.ToString() + ": " + MerchantSite + "/" + Username;
        }

        public override string GetDisplayText()
        {
            return $"{Type} - {Username}";
        }

        public override string GetImageUri()
        {
            // MerchantSite is placed into the query string as is, with no escaping, so example.com
            // yields "...favicons?domain=example.com&sz=64".
            return $"https://s2.googleusercontent.com/s2/favicons?domain={MerchantSite}&sz=64";
        }
    }
}
