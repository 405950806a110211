/*
 * Hosts the app's master-detail shell and swaps the detail pane among the menu pages. Pages are
 * built on first request and cached per menu id in MenuPages, so each page and its view model are
 * kept across later switches. Three paths reach NavigateFromMenu: the SWITCH_PAGE message,
 * OnAppearing choosing a start page from device status, and item selection on the menu page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ZendeRio.Models;
using ZendeRio.Services;
using ZendeRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [DesignTimeVisible(false)]
    [Obsolete]
    public partial class MainPage : MasterDetailPage
    {
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        /// <summary>
        /// Looked up from DependencyService on every access instead of being stored.
        /// </summary>
        private DeviceService DeviceService => DependencyService.Get<DeviceService>();

        /// <summary>
        /// Created with the page and handed to the notifications page when that page is first
        /// built.
        /// </summary>
        NotificationsViewModel _NotificationViewModel = new NotificationsViewModel();

        /// <summary>
        /// Detail pages keyed by the integer value of MenuItemType. Only NavigateFromMenu fills it.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();

            // Shows the menu beside the detail pane in portrait orientation.
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            MessagingCenter.Subscribe<string>(this, Constants.MessageChannel.SWITCH_PAGE, async (pageName) =>
            {
                // Maps a page name sent on SWITCH_PAGE to its menu id. Any unrecognised name falls
                // back to Notifications.
                if(pageName.Equals(Constants.ViewNames.NOTIFICATION_PAGE))
                    await NavigateFromMenu((int)MenuItemType.Notifications);
                else if (pageName.Equals(Constants.ViewNames.DEVICE_PAGE))
                    await NavigateFromMenu((int)MenuItemType.Device);
                else if (pageName.Equals(Constants.ViewNames.PHONE_MIGRATION_PAGE))
                    await NavigateFromMenu((int)MenuItemType.Migration);
                else if (pageName.Equals(Constants.ViewNames.ABOUT_PAGE))
                    await NavigateFromMenu((int)MenuItemType.About);
                else if (pageName.Equals(Constants.ViewNames.ASSETS_PAGE))
                    await NavigateFromMenu((int)MenuItemType.Assets);
                else
                    await NavigateFromMenu((int)MenuItemType.Notifications);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance. Because NavigateFromMenu skips the swap when the target is
            // already the detail, later appearances don't rebuild or reset the pane.
            SwitchPage();
        }

        private async void SwitchPage()
        {
            // An active device starts on Notifications. Any other status opens the Device page.
            if (DeviceService.Device.Status == DeviceStatus.ACTIVE)
            {
                await NavigateFromMenu((int)MenuItemType.Notifications);
            }
            else
            {
                await NavigateFromMenu((int)MenuItemType.Device);
            }
        }

        public async Task NavigateFromMenu(int id)
        {
            // id must be one of the five cases below. Any other value is never added, so the
            // lookup after the switch throws KeyNotFoundException.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuItemType.Device:
                        MenuPages.Add(id, new NavigationPage(new DevicePage(new DeviceViewModel())));
                        break;
                    case (int)MenuItemType.Assets:
                        MenuPages.Add(id, new NavigationPage(new AssetsPage(new AssetsViewModel(), new OnlineAccountViewModel(), new CreditCardViewModel(), new IoTViewModel())));
                        break;
                    case (int)MenuItemType.Notifications:
                        MenuPages.Add(id, new NavigationPage(new NotificationsPage(_NotificationViewModel)));
                        break;
                    case (int)MenuItemType.About:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
                    case (int)MenuItemType.Migration:
                        MenuPages.Add(id, new NavigationPage(new PhoneMigrationPage(new PhoneMigrationViewModel())));
                        break;
                }
            }

            var newPage = MenuPages[id];

            // A page is swapped in only when it differs from the current detail. Choosing the page
            // already shown leaves Detail and IsPresented unchanged.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // On Android the menu is hidden 100 ms after the detail swap. Other platforms hide
                // it at once.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }
    }
}
