/*
 * Backs the About screen. It sets the title, builds a command that opens a fixed web page in the
 * system browser, reads the app version from the platform helper, and asks the device service
 * whether debug logging is on to decide if a log button shows.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZendeRio.Services;

namespace ZendeRio.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        DeviceService _DeviceService => DependencyService.Get<DeviceService>();
        private string _AppVersion = string.Empty;

        public AboutViewModel()
        {
            Title = "About";
            OpenWebCommand = new Command(async () => {
                await Browser.OpenAsync("https://www.vendor.example");
            });

            AppVersion = platformUtil.AppVersion();
        }

        public ICommand OpenWebCommand { get; }
        public string AppVersion {
            // The backing field holds the raw version and the getter adds the prefix, so a stored
            // "1.2" reads as "Version 1.2".
            get { return "Version " + _AppVersion; }
            set { SetProperty(ref _AppVersion, value); }
        }
        public bool ShowLogButton { get { return _DeviceService.LogDebugEnabled(); } }
    }
}
