/*
 * Page that binds itself to a supplied view model and passes that view model its
 * ProgressBarCountdown element.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneMigrationPage : ContentPage
    {
        private Services.CountryCodeService _CountryCodeService => DependencyService.Get<Services.CountryCodeService>();
        private readonly PhoneMigrationViewModel _viewModel;
        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public PhoneMigrationPage(PhoneMigrationViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            // Must come after InitializeComponent, which creates the ProgressBarCountdown element
            // from the XAML.
            _viewModel.ProgressBarCountdown = this.ProgressBarCountdown;
        }
    }
}
