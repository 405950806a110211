/*
 * Displays an SMS view model by binding the page to it and handing it the page's countdown
 * progress bar to drive.
 */
using ZendeRio.ViewModels;
using ZendeRio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SMSPage : ContentPage
    {
        readonly SMSViewModel _viewModel;

        /// <summary>
        /// Resolved from DependencyService on every access rather than cached.
        /// </summary>
        private CountryCodeService _CountryCodeService => DependencyService.Get<CountryCodeService>();

        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public SMSPage(SMSViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = _viewModel = viewModel;
        
            // Runs after InitializeComponent, which sets up the XAML-named progress bar.
            _viewModel.ProgressBarCountdown = ProgressBarCountdown;
        }
    }
}
