/*
 * Code-behind for the notifications page: the constructor loads the XAML and binds the given view
 * model. Each time the page appears, it asks that view model to display its notification.
 */
using ZendeRio.Services;
using ZendeRio.ViewModels;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        private NotificationsViewModel _viewModel;

        private CountryCodeService _CountryCodeService => DependencyService.Get<CountryCodeService>();
        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public NotificationsPage(NotificationsViewModel viewModel)
        {
            InitializeComponent();

            // One assignment stores the view model for OnAppearing and makes it the binding source
            // for the XAML.
            BindingContext = _viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            _viewModel.DisplayNotification();

            base.OnAppearing();
        }
    }
}
