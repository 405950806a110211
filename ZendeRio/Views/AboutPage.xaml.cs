/*
 * Shows the About page bound to an AboutViewModel; tapping the log button pushes a LogPage with a
 * fresh LogViewModel onto the navigation stack.
 */
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();

            BindingContext = new AboutViewModel();
        }

        private async void BtnLog_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new LogPage(new LogViewModel()));
        }
    }
}
