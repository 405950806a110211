/*
 * Page whose compiled XAML binds to a view model supplied through its constructor, which it then
 * reinitialises.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IoTPage : ContentPage
    {
        private readonly IoTViewModel _viewModel;

        public IoTPage(IoTViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = _viewModel = viewModel;

            // Runs after the binding is set, and again for every new page built on the same view
            // model.
            _viewModel.ReInit();
        }
    }
}
