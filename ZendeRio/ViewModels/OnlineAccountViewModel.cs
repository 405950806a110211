/*
 * Holds one online account and copies its fields into separate bindable strings for display.
 * Setting OnlineAccount does not change any of the text properties, so ReInit must be called
 * afterwards to copy FirstName, LastName, Username, MerchantSite and Description across.
 */
using ZendeRio.Models;

namespace ZendeRio.ViewModels
{
    public class OnlineAccountViewModel : BaseViewModel
    {
        public OnlineAccountViewModel()
        {
            Title = "Online Account";
        }

        /// <summary>
        /// With no account, every text field becomes a single space. A blank or whitespace-only
        /// description also becomes one space rather than empty, while the other fields are copied
        /// as they are, null included.
        /// </summary>
        public void ReInit()
        {
            if (OnlineAccount == null)
            {
                FirstName = " ";
                LastName = " ";
                UserName = " ";
                MerchantSite = " ";
                Description = " ";
                return;
            }
            FirstName = OnlineAccount.FirstName;
            LastName = OnlineAccount.LastName;
            UserName = OnlineAccount.Username;
            MerchantSite = OnlineAccount.MerchantSite;
            if (!string.IsNullOrWhiteSpace(OnlineAccount.Description))
                Description = OnlineAccount.Description;
            else
                Description = " ";
        }

        /// <summary>
        /// Stored and raised as a change only; ReInit is the only reader of it in this class.
        /// </summary>
        private OnlineAccount _OnlineAccount;
        public OnlineAccount OnlineAccount
        {
            get => _OnlineAccount;
            set => SetProperty(ref _OnlineAccount, value);
        }

        private string _FirstName = string.Empty;
        public string FirstName
        {
            get => _FirstName;
            set => SetProperty(ref _FirstName, value);
        }

        private string _LastName = string.Empty;
        public string LastName
        {
            get => _LastName;
            set => SetProperty(ref _LastName, value);
        }

        private string _UserName = string.Empty;
        public string UserName
        {
            get => _UserName;
            set => SetProperty(ref _UserName, value);
        }

        private string _MerchantSite = string.Empty;
        public string MerchantSite
        {
            get => _MerchantSite;
            set => SetProperty(ref _MerchantSite, value);
        }

        private string _Description = string.Empty;
        public string Description
        {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }
    }
}
