/*
 * Holds one CreditCard and copies its fields into separate bindable strings for display. Setting
 * CreditCard alone does not refresh those strings. ReInit has to be called afterwards to copy the
 * card's values into them.
 */
using ZendeRio.Models;
using System;
using Xamarin.Forms;

namespace ZendeRio.ViewModels
{
    public class CreditCardViewModel : BaseViewModel
    {
        public CreditCardViewModel()
        {
            Title = "Credit Card";
        }

        /// <summary>
        /// With no card, every field becomes a single space. With a card, the values are copied as
        /// they are, except Description.
        /// </summary>
        public void ReInit() {
            if(this.CreditCard == null) {
                FirstName = " ";
                LastName = " ";
                CardNumber = " ";
                ZipCode = " ";
                CardLogoUri = " ";
                CardProvider = " ";
                Description = " ";
            }
            else {
                FirstName = CreditCard.FirstName;
                LastName = CreditCard.LastName;
                CardNumber = CreditCard.CardNumber;
                ZipCode = CreditCard.ZipCode;
                CardLogoUri = CreditCard.CardLogoUri;
                CardProvider = CreditCard.CardProvider;
                // A blank or whitespace-only description is replaced by a single space, matching
                // the no-card case.
                if(!String.IsNullOrWhiteSpace(CreditCard.Description)) {
                    Description = CreditCard.Description;
                }
                else {
                    Description = " ";
                }
            }
        }

        /// <summary>
        /// Changing this raises its own notification only. The display fields change only through
        /// ReInit.
        /// </summary>
        private CreditCard _CreditCard;
        public CreditCard CreditCard {
            get { return _CreditCard; }
            set { SetProperty(ref _CreditCard, value); }
        }

        private string _FirstName = String.Empty;
        public string FirstName {
            get { return _FirstName; }
            set { SetProperty(ref _FirstName, value); }
        }

        private string _LastName = String.Empty;
        public string LastName {
            get { return _LastName; }
            set { SetProperty(ref _LastName, value); }
        }

        private string _CardNumber = String.Empty;
        public string CardNumber {
            get { return _CardNumber; }
            set { SetProperty(ref _CardNumber, value); }
        }

        private string _CardProvider = String.Empty;
        public string CardProvider {
            get { return _CardProvider; }
            set { SetProperty(ref _CardProvider, value); }
        }

        private string _ZipCode = String.Empty;
        public string ZipCode {
            get { return _ZipCode; }
            set { SetProperty(ref _ZipCode, value); }
        }

        private string _CardLogoUri = String.Empty;
        public string CardLogoUri {
            get { return _CardLogoUri; }
            set { SetProperty(ref _CardLogoUri, value); }
        }

        private string _Description = String.Empty;
        public string Description {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }
    }
}
