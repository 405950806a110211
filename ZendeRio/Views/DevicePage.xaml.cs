/*
 * Shows a device view model's data, refreshes it each time the page appears, pushes
 * device-status-change messages into the view model, and opens a new SMS page when the
 * phone-number confirmation button is tapped.
 */
using ZendeRio.Models;
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        private readonly DeviceViewModel _viewModel;

        public DevicePage (DeviceViewModel viewModel)
        {
            InitializeComponent();
            // The field and the binding context hold the same instance, so status updates show up
            // in the bound UI.
            BindingContext = _viewModel = viewModel;

            btnConfirmPhoneNumber.Clicked += BtnConfirmPhoneNumber_Clicked;

            MessagingCenter.Subscribe<AllelioMessage>(this, Constants.MessageChannel.DEVICE_STATUS_CHANGE, bentenMsg => {

                _viewModel.UpdateDeviceStatus(bentenMsg.Data[Constants.AllelioMessageDataTags.DeviceStatus]);
            });
        }

        private void BtnConfirmPhoneNumber_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new SMSPage(new SMSViewModel()));
        }

        protected override void OnAppearing()
        {
            // Runs before the base call, each time the page appears, including on return from the
            // SMS page.
            _viewModel?.RefreshDeviceInfo();

            base.OnAppearing();
        }
    }
}
