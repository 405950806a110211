/*
 * Shows a compiled-XAML page bound to a supplied view model, and calls ReInit on it whenever a
 * page instance is built.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlineAccountPage : ContentPage
    {
        readonly OnlineAccountViewModel _viewModel;

        public OnlineAccountPage(OnlineAccountViewModel viewModel)
        {
            InitializeComponent();

            // One instance serves as both the binding source and the field.
            BindingContext = _viewModel = viewModel;
            _viewModel.ReInit();
        }
    }
}
