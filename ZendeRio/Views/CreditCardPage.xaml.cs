/*
 * Shows the credit card screen, compiling its XAML at build time and binding it to a
 * caller-supplied view model.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardPage : ContentPage
    {
        private readonly CreditCardViewModel _viewModel;

        public CreditCardPage(CreditCardViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            // Runs after the binding context is set, so any property changes it raises update the
            // bound controls.
            _viewModel.ReInit();
        }
    }
}
