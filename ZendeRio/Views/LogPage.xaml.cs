/*
 * Page whose compiled XAML binds to the LogViewModel passed into its constructor; unlike IoTPage,
 * it does not reinitialise it.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : ContentPage
    {
        private readonly LogViewModel _viewModel;

        public LogPage(LogViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = _viewModel = viewModel;
        }
    }
}
