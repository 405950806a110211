/*
 * Shows the device service's debug text in the Log screen. The text is read once, in the
 * constructor.
 */
using ZendeRio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZendeRio.ViewModels
{
    public class LogViewModel : BaseViewModel
    {

        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        DeviceService deviceService => DependencyService.Get<DeviceService>();
        private string _Log = string.Empty;
        public LogViewModel()
        {
            Title = "Log";
            ShowLog();
        }

        public string Log
        {
            get { return _Log; }
            set { SetProperty(ref _Log, value); }
        }

        /// <summary>
        /// The text is read once. Later debug output appears only in a new LogViewModel.
        /// </summary>
        private void ShowLog() {
            Log = deviceService.GetDebug();
        }
    }
}
