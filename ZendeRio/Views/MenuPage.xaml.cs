/*
 * Builds the side menu list and passes each selection to the root MainPage, which turns the item's
 * MenuItemType into a cached detail page.
 */
using ZendeRio.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZendeRio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio.Views
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        List<HomeMenuItem> menuItems;

        private DeviceService _DeviceService => DependencyService.Get<DeviceService>();


        public MenuPage()
        {
            InitializeComponent();

            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.Device, Title="Device" },
                new HomeMenuItem {Id = MenuItemType.About, Title="About" },
                new HomeMenuItem {Id = MenuItemType.Assets, Title="Assets" },
                new HomeMenuItem {Id = MenuItemType.Notifications, Title="Notifications" },
            };

            // The null-conditional chain gives null when the service or device is missing. Null is
            // not ACTIVE, so Phone Migration is listed then too.
            if (_DeviceService?.Device?.Status != DeviceStatus.ACTIVE)
            {
                menuItems.Add(new HomeMenuItem { Id = MenuItemType.Migration, Title = "Phone Migration" });
            }

            ListViewMenu.ItemsSource = menuItems;

            // Preselects Device before the handler is attached, so this selection doesn't
            // navigate.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A cleared selection arrives here with a null item and is ignored.
                if (e.SelectedItem == null)
                    return;

                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }

        /// <summary>
        /// Read from Application.Current on each use. It is null if the main page isn't a MainPage.
        /// </summary>
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }
    }
}
