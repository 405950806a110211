/*
 * A credit-card asset whose text fields all start empty. Equality and hashing look only at Id,
 * CardNumber and ZipCode, and its display text and image come from the card number and the logo
 * URI.
 */
using System;
using System.Collections.Generic;

namespace ZendeRio.Models
{
    public class CreditCard : Asset, IEquatable<CreditCard>
    {
        public CreditCard() : base(AssetType.CreditCard)
        {
            FirstName = string.Empty;
            LastName = string.Empty;
            CardNumber = string.Empty;
            ZipCode = string.Empty;
            CardLogoUri = string.Empty;
            CardProvider = string.Empty;
        }
        
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string ZipCode { get; set; }
        public string CardLogoUri {get; set; }
        public string CardProvider { get; set; }

        /// <summary>
        /// The as cast yields null for anything that is not a CreditCard, so such comparisons
        /// return false instead of throwing.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as CreditCard);
        }

        public bool Equals(CreditCard other)
        {
            // Names, provider, logo and description are ignored, so two cards with the same id,
            // number and zip are equal even when their holder names differ.
            return other != null &&
                   Id == other.Id &&
                   CardNumber == other.CardNumber &&
                   ZipCode == other.ZipCode;
        }

        public override int GetHashCode()
        {
            // Hashing uses the same three fields as Equals, so equal cards hash alike. The default
            // comparer hashes a null Id as 0, so an unsaved card still hashes, and the
            // multiply-add wraps on overflow in the default unchecked context.
            var hashCode = -653198321;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CardNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ZipCode);
            return hashCode;
        }

        public override string ToString()
        {
            // A card numbered 1234 gives "CreditCard: 1234" here, while GetDisplayText gives
            // "CreditCard - 1234"; both show the whole stored number.
            return Type.ToString() + ": " + CardNumber;
        }

        public override string GetDisplayText()
        {
            return $"{Type} - {CardNumber}";
        }

        public override string GetImageUri()
        {
            // Returns the logo URI as stored, which is an empty string unless a caller sets one.
            return CardLogoUri;
        }
    }
}
