/*
 * Shows a list of assets and opens a detail page for the one tapped. The assets view model is the
 * page's binding context and reloads its assets each time the page appears. The three other view
 * models are kept from construction; on a tap, the matching one is given the asset before its page
 * is pushed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZendeRio.Models;
using ZendeRio.ViewModels;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetsPage : ContentPage
    {
        readonly AssetsViewModel _assetsViewModel;
        readonly OnlineAccountViewModel _onlineAccountViewModel;
        readonly CreditCardViewModel _creditCardViewModel;
        readonly IoTViewModel _iotViewModel;

        /// <summary>
        /// Resolved through DependencyService on every access rather than stored.
        /// </summary>
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public AssetsPage(
            AssetsViewModel assetsViewModel,
            OnlineAccountViewModel onlineAccountViewModel,
            CreditCardViewModel creditCardViewModel,
            IoTViewModel iotViewModel
        )
        {
            InitializeComponent();

            BindingContext = _assetsViewModel = assetsViewModel;
            _onlineAccountViewModel = onlineAccountViewModel;
            _creditCardViewModel = creditCardViewModel;
            _iotViewModel = iotViewModel;
        }

        /// <summary>
        /// Because the assets load is awaited first, base.OnAppearing runs only after loading has
        /// finished or failed.
        /// </summary>
        protected async override void OnAppearing()
        {
            platformUtil.AllelioLog("I", Constants.TAG, "In OnAppearing");

            await LoadAssets();

            base.OnAppearing();
        }

        async System.Threading.Tasks.Task LoadAssets()
        {
            try
            {
                // A load failure is logged by message and not rethrown. The finally block clears
                // IsBusy whether or not loading succeeded.
                IsBusy = true;

                await _assetsViewModel.LoadAssets(false);
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            Asset asset = (Asset)e.Item;

            // Type picks the subclass cast below. A type matching no branch pushes no page, but
            // the list selection is still cleared afterwards.
            if (asset.Type == AssetType.Login)
            {
                _onlineAccountViewModel.OnlineAccount = (OnlineAccount)asset;
                await Navigation.PushAsync(new OnlineAccountPage(_onlineAccountViewModel));
            }
            else if (asset.Type == AssetType.CreditCard)
            {
                _creditCardViewModel.CreditCard = (CreditCard)asset;
                await Navigation.PushAsync(new CreditCardPage(_creditCardViewModel));
            }
            else if (asset.Type == AssetType.IoT)
            {
                _iotViewModel.IoT = (IoT)asset;
                await Navigation.PushAsync(new IoTPage(_iotViewModel));
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
