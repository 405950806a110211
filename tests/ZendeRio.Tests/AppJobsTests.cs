/*
 * Drives the app end to end through its pages, view models and services, checking each effect in
 * the UI and in the Store of the API server that AppFixture starts in process. The steps share one
 * app, one device record and the ZendeRio preferences, so each step begins with the state the step
 * before it left. Registration leaves the device inactive, the SMS check activates it, the next
 * steps use that active device and its assets, and deletion and migration come last. StepOrderer
 * sorts by method name with an ordinal comparison, so the two-digit StepNN prefix must stay padded
 * to keep that order. Most commands finish asynchronously, so steps poll the UI and the Store
 * through AppFixture.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZendeRio.Droid;
using ZendeRio.Models;
using ZendeRio.Services;
using ZendeRio.ViewModels;
using ZendeRio.Views;
using static ZendeRio.Tests.AppFixture;

namespace ZendeRio.Tests
{
    /// <summary>
    /// The app's jobs (shared/JOBS.md), driven as a user or Android would, in the order of a
    /// phone's life: start, register, confirm, use, delete, migrate. StepNN gives the order.
    /// </summary>
    [TestCaseOrderer("ZendeRio.Tests.StepOrderer", "ZendeRio.Tests")]
    public class AppJobsTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// The one fixture every step shares; its Store, its console Output and the app it launched
        /// persist from step to step.
        /// </summary>
        private readonly AppFixture _App;

        /// <summary>
        /// xUnit builds a new instance of this class for each test but passes the same AppFixture
        /// each time, so no state may live in instance fields.
        /// </summary>
        public AppJobsTests(AppFixture app)
        {
            _App = app;
        }

        /// <summary>
        /// Resolved from DependencyService on each use, so steps always read the app's current
        /// Device, whose id, UUID, status and token the steps change.
        /// </summary>
        private static DeviceService DeviceService => DependencyService.Get<DeviceService>();

        /// <summary>
        /// Queue of pending requests; steps read it with GetNotification and clear the current
        /// request with RemoveNotification so the next one can show.
        /// </summary>
        private static NotificationService NotificationService => DependencyService.Get<NotificationService>();

        /// <summary>
        /// Selects a menu entry the way a tap would, by setting SelectedItem on the master page's
        /// ListView; Single throws if the menu holds no entry, or more than one, for the id.
        /// </summary>
        private void SelectMenu(MenuItemType id)
        {
            ListView list = ((MenuPage)_App.MainPage.Master).FindByName<ListView>("ListViewMenu");
            list.SelectedItem = ((IEnumerable<HomeMenuItem>)list.ItemsSource).Single(i => i.Id == id);
        }

        /// <summary>
        /// The cast with as yields null while another page is on top, so WaitFor keeps polling
        /// until a T is shown or ten seconds pass.
        /// </summary>
        private T Show<T>(MenuItemType id) where T : Page
        {
            SelectMenu(id);
            return WaitFor(() => _App.Shown as T);
        }

        /// <summary>
        /// Builds the data of a user-action push. The request time goes as UTC DateTime ticks;
        /// steps pass a past time to test expiry, e.g. 57 seconds ago in Step13 and 61 in Step19.
        /// Every request carries the same socket id.
        /// </summary>
        private static Dictionary<string, string> Request(string requestType, string body, DateTime? time = null)
        {
            return new Dictionary<string, string>
            {
                ["AllelioMessageType"] = "UserAction",
                [Constants.AllelioMessageDataTags.RequestType] = requestType,
                [Constants.AllelioMessageDataTags.AllelioBody] = body,
                [Constants.AllelioMessageDataTags.SocketId] = "socket-1",
                [Constants.AllelioMessageDataTags.NotificationTimeUTC] = (time ?? DateTime.UtcNow).Ticks.ToString()
            };
        }

        // MainActivity posts every notification under id 100.
        private const int TrayId = 100;

        /// <summary>
        /// Login body; its FullName is what the Notifications page shows in Step12.
        /// </summary>
        private const string LoginBody = "{\"FullName\":\"Ada Lovelace\",\"Username\":\"ada\",\"MerchantSite\":\"shop.example\"}";

        [Fact]
        public void Step01_Job01_StartShowsMenuAndDevicePage()
        {
            // The fixture's launch points the app at its own server on port 5080 with debug
            // logging on.
            Assert.Equal("http://127.0.0.1:5080/", App.LaunchSettings.ApiUrl);
            Assert.True(App.LaunchSettings.LogDebug);
            Assert.IsType<MenuPage>(_App.MainPage.Master);
            Assert.Equal(392, App.ScreenWidth);

            // The Device page is the start page; its view model loads the countries
            // asynchronously, so the step waits for the list before reading Feedback.
            var vm = (DeviceViewModel)WaitFor(() => _App.Shown as DevicePage).BindingContext;
            WaitFor(() => vm.Countries != null && vm.Countries.Contains("United Kingdom"));
            Assert.StartsWith("This device is not registered.", vm.Feedback);
            // The install's push token went to UpdateTokenAsync, which keeps it for registration.
            WaitFor(() => DeviceService.Device.Token.Value == FirebaseInstanceId.Instance.Token);
        }

        [Fact]
        public void Step02_Job02_MenuAndSwitchPageShowEachSection()
        {
            // Before confirmation the device is not active, so the assets list stays empty and the
            // feedback says why.
            var assets = Show<AssetsPage>(MenuItemType.Assets);
            var assetsViewModel = (AssetsViewModel)assets.BindingContext;
            WaitFor(() => assetsViewModel.Feedback.StartsWith("This device is not active"));
            Assert.Empty(assetsViewModel.Assets);
            Show<AboutPage>(MenuItemType.About);
            Show<NotificationsPage>(MenuItemType.Notifications);
            Show<PhoneMigrationPage>(MenuItemType.Migration);
            Show<DevicePage>(MenuItemType.Device);

            // SWITCH_PAGE messages carry the target view name as the sender; the app answers by
            // showing that section, as a menu pick does.
            MessagingCenter.Send(Constants.ViewNames.ABOUT_PAGE, Constants.MessageChannel.SWITCH_PAGE);
            WaitFor(() => _App.Shown as AboutPage);
            MessagingCenter.Send(Constants.ViewNames.DEVICE_PAGE, Constants.MessageChannel.SWITCH_PAGE);
            WaitFor(() => _App.Shown as DevicePage);
        }

        [Fact]
        public void Step03_DevicePageNamesEachEmptyFieldAndCallsNothing()
        {
            // Runs on the Device page that Step02 left shown. Clearing the country leaves every
            // required field empty, so the feedback must list all five.
            var vm = (DeviceViewModel)_App.Shown.BindingContext;
            vm.SelectedCountry = "";
            vm.SaveDeviceCommand.Execute(null);

            WaitFor(() => vm.Feedback.StartsWith("First Name field cannot be empty."));
            foreach (string field in new[] { "Last Name field", "Phone number field", "Please select Country", "Email field" })
                Assert.Contains(field, vm.Feedback);
            // Validation fails before any server call, so the Store still holds no device; Step04
            // then registers the first one.
            Assert.Empty(_App.Store.Devices);
        }

        [Fact]
        public void Step04_Job03_RegisterTheDevice()
        {
            var page = (DevicePage)_App.Shown;
            var vm = (DeviceViewModel)page.BindingContext;
            // Text is set on the named controls, so the values reach the view model through the
            // page's bindings.
            page.FindByName<Entry>("EntryFirstName").Text = "Ada";
            page.FindByName<Entry>("EntryLastName").Text = "Lovelace";
            page.FindByName<Entry>("EntryEmail").Text = "ada@example.com";
            page.FindByName<Entry>("EntryPhoneNumber").Text = "7700900123";
            page.FindByName<Picker>("PickerCountries").SelectedItem = "United Kingdom";
            vm.SaveDeviceCommand.Execute(null);

            // The Confirm button appears once the server holds the device as INACTIVE; its id is
            // the one DeviceService keeps and the ZendeRio preferences store.
            WaitFor(() => vm.DisplayConfirmButton);
            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            Assert.Equal(DeviceStatus.INACTIVE, server.Status);
            Assert.Equal("United Kingdom", server.Country);
            // The token kept by UpdateTokenAsync in Step01 travels with the registration.
            Assert.Equal(FirebaseInstanceId.Instance.Token, server.Token.Value);
            Assert.Equal(server.Id, Preferences.Get("Id", "", "ZendeRio"));
            Assert.StartsWith("This device needs to activated.", vm.Feedback);
        }

        [Fact]
        public void Step05_Job06_ConfirmThePhoneBySms()
        {
            ((DevicePage)_App.Shown).FindByName<Button>("btnConfirmPhoneNumber").SendClicked();
            // The Confirm button pushes the SMS page on the Device section's stack; the step pops
            // it at the end so Step06 finds the Device page again.
            var page = WaitFor(() => _App.Shown as SMSPage);
            var vm = (SMSViewModel)page.BindingContext;
            string deviceId = DeviceService.Device.Id;

            // MAX_SMS_TIMEOUT is a mutable static; lowering it to 2 lets the Resend button appear
            // within WaitFor's ten seconds, and the finally restores it for every later step even
            // if the wait times out.
            int timeout = Constants.MAX_SMS_TIMEOUT;
            Constants.MAX_SMS_TIMEOUT = 2;
            try
            {
                vm.SendCommand.Execute(null);
                // The timer shows the Resend button first, then sets the feedback.
                WaitFor(() => vm.DisplayResendButton && vm.Feedback == "Please click on Resend Button to receive a new SMS Code.");
            }
            finally
            {
                Constants.MAX_SMS_TIMEOUT = timeout;
            }
            // The number is shown in international form: +44 for United Kingdom followed by the
            // number typed in Step04.
            Assert.Equal("+447700900123", vm.PhoneNumber);

            // Resend sends a fresh code, so the code read next is the last SMS the Store holds for
            // this device, taken under a lock on Store.
            vm.ResendCommand.Execute(null);
            WaitFor(() => vm.DisplayVerifyButton);
            ApiServer.SmsMessage sms = _App.LastSms(deviceId);
            Assert.Equal("+447700900123", sms.Phone);
            Entry code = page.FindByName<Entry>("EntryCode");

            // Five digits are refused with the prompt to give the code, unlike the six-digit wrong
            // code below, which reaches the check of the code itself.
            code.Text = "12345";
            vm.VerifyCommand.Execute(null);
            WaitFor(() => vm.Feedback == "Please specify auth code recieved via SMS before proceeding!");
            // A wrong code that still has six digits: one above the real code, with 999999 turned
            // into 100000 so it never grows to seven digits. E.g. code 482913 gives 482914.
            code.Text = (sms.Code == 999999 ? 100000 : sms.Code + 1).ToString();
            vm.VerifyCommand.Execute(null);
            WaitFor(() => vm.Feedback == "SMS Code specified is incorrect. Please provide the correct code.");
            code.Text = sms.Code.ToString();
            vm.VerifyCommand.Execute(null);
            WaitFor(() => vm.Feedback == "Congratulations! You device has been successfully registered.");

            // Activation shows on the server record, on the app's Device and in the Status
            // preference, stored as "1".
            Assert.Equal(DeviceStatus.ACTIVE, _App.ServerDevice(deviceId).Status);
            Assert.Equal(DeviceStatus.ACTIVE, DeviceService.Device.Status);
            Assert.Equal("1", Preferences.Get("Status", "", "ZendeRio"));
            // Popping returns to the Device page, which Step06 waits for.
            page.Navigation.PopAsync().Wait();
        }

        [Fact]
        public void Step06_Job04_UpdateTheDevice()
        {
            var page = WaitFor(() => _App.Shown as DevicePage);
            var vm = (DeviceViewModel)page.BindingContext;
            // Once active, the Confirm button is hidden, and saving updates the existing server
            // record.
            Assert.False(vm.DisplayConfirmButton);
            page.FindByName<Entry>("EntryLastName").Text = "Byron";
            page.FindByName<Editor>("EntryDescription").Text = "Work phone";
            vm.SaveDeviceCommand.Execute(null);

            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            // server is the Store's own object, so the update shows on it in place; waiting for
            // IsBusy to end as well makes sure Feedback is final.
            WaitFor(() => server.LastName == "Byron" && !vm.IsBusy);
            Assert.Equal("Work phone", server.Description);
            Assert.Equal("Byron", Preferences.Get("LastName", "", "ZendeRio"));
            Assert.Equal("This device is ready to receive notifications.", vm.Feedback);
        }

        [Fact]
        public async Task Step07_Job07_StatusPushAndForbiddenAnswerReachTheDevicePage()
        {
            var vm = (DeviceViewModel)_App.Shown.BindingContext;
            // A DeviceStatusChange push with status "2" moves the app's device to DISABLED, and
            // the Device page's feedback follows.
            Push(new Dictionary<string, string> { ["AllelioMessageType"] = "DeviceStatusChange", [Constants.AllelioMessageDataTags.DeviceStatus] = "2" });
            WaitFor(() => DeviceService.Device.Status == DeviceStatus.DISABLED);
            Assert.StartsWith("This device has been disabled.", vm.Feedback);

            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            // With the server record set to MIGRATED, the token update is refused:
            // UpdateTokenAsync returns false, and the app's device then takes the MIGRATED status
            // and stores "5".
            server.Status = DeviceStatus.MIGRATED;
            Assert.False(await DeviceService.UpdateTokenAsync("token-after-migration", DateTime.UtcNow));
            WaitFor(() => DeviceService.Device.Status == DeviceStatus.MIGRATED);
            Assert.StartsWith("This device has been migrated to another device.", vm.Feedback);
            Assert.Equal("5", Preferences.Get("Status", "", "ZendeRio"));

            // Status pushes come as data-only messages too.
            server.Status = DeviceStatus.ACTIVE;
            // The server record was set back to ACTIVE just above, so the later steps, which call
            // the server as this device, are accepted again.
            Push(new Dictionary<string, string> { ["AllelioMessageType"] = "DeviceStatusChange", [Constants.AllelioMessageDataTags.DeviceStatus] = "1" }, text: null);
            WaitFor(() => DeviceService.Device.Status == DeviceStatus.ACTIVE);
        }

        [Fact]
        public async Task Step08_Job09_OnlineAccounts()
        {
            // Services are built directly and called with DeviceService.Device, whose id and UUID
            // go with each call; results are checked on the Store's own objects.
            var service = new OnlineAccountService();
            Models.Device device = DeviceService.Device;
            Assert.True(await service.SaveOnlineAccountAsync(new OnlineAccount { Username = "ada", MerchantSite = "shop.example", FirstName = "Ada" }, device));
            var old = new OnlineAccount { Username = "old", MerchantSite = "old.example" };
            // Saving a new account writes the Id the server assigned back to the object passed in,
            // as the next assert checks.
            Assert.True(await service.SaveOnlineAccountAsync(old, device));
            var ada = _App.Store.Accounts.Single(a => a.Username == "ada");
            string oldId = _App.Store.Accounts.Single(a => a.Username == "old").Id;
            Assert.Equal(oldId, old.Id);

            // An Id makes this an update of the existing entry; ada is the Store's object, so its
            // new LastName can be read on it at once.
            Assert.True(await service.SaveOnlineAccountAsync(new OnlineAccount { Id = ada.Id, FirstName = "Ada", LastName = "King", Description = "shopping" }, device));
            Assert.Equal("King", ada.LastName);
            Assert.True(await service.DeleteOnlineAccountAsync(oldId, device.Id, device.UUID));
            // A second delete of the same id returns false, since the entry is gone.
            Assert.False(await service.DeleteOnlineAccountAsync(oldId, device.Id, device.UUID));
            Assert.DoesNotContain(_App.Store.Accounts, a => a.Id == oldId);
        }

        [Fact]
        public async Task Step09_Job10_CreditCards()
        {
            var service = new CreditCardService();
            Models.Device device = DeviceService.Device;
            Assert.True(await service.SaveCreditCardAsync(new CreditCard { CardNumber = "4111111111111111", ZipCode = "10001", FirstName = "Ada" }, device));
            var other = new CreditCard { CardNumber = "5500000000000004", ZipCode = "10002" };
            Assert.True(await service.SaveCreditCardAsync(other, device));
            var visa = _App.Store.CreditCards.Single(c => c.CardNumber == "4111111111111111");
            string otherId = _App.Store.CreditCards.Single(c => c.CardNumber == "5500000000000004").Id;
            Assert.Equal(otherId, other.Id);
            // The saved card carries the provider Visa for this number, which the card page shows
            // again in Step11.
            Assert.Equal("Visa", visa.CardProvider);

            Assert.True(await service.SaveCreditCardAsync(new CreditCard { Id = visa.Id, FirstName = "Ada", LastName = "King", Description = "travel" }, device));
            Assert.Equal("travel", visa.Description);
            Assert.True(await service.DeleteCreditCardAsync(otherId, device.Id, device.UUID));
            Assert.DoesNotContain(_App.Store.CreditCards, c => c.Id == otherId);
        }

        [Fact]
        public async Task Step10_Job11_IoTDevices()
        {
            // Taken before the first call, so AssertNoPasscodeLogged covers every time step in
            // which these calls ran.
            DateTime start = DateTime.UtcNow;
            var service = new IoTService();
            Models.Device device = DeviceService.Device;
            Assert.True(await service.SaveIoTAsync(new IoT { Name = "Thermostat", MacAddress = "00:11:22:33:44:55" }, device));
            var lamp = new IoT { Name = "Lamp", MacAddress = "00:11:22:33:44:66" };
            Assert.True(await service.SaveIoTAsync(lamp, device));
            // Saving the same object again updates the entry the first save created.
            lamp.Description = "desk";
            // The first save set lamp.Id, so this second save changes that entry instead of adding
            // a new one.
            Assert.True(await service.SaveIoTAsync(lamp, device));
            Assert.Equal("desk", _App.Store.IoTs.Single(i => i.Name == "Lamp").Description);
            var thermostat = _App.Store.IoTs.Single(i => i.Name == "Thermostat");
            string lampId = _App.Store.IoTs.Single(i => i.Name == "Lamp").Id;

            // Update by Id renames the thermostat; Step11 expects the new name in the asset list.
            Assert.True(await service.SaveIoTAsync(new IoT { Id = thermostat.Id, Name = "Hall thermostat", Description = "hall" }, device));
            Assert.Equal("Hall thermostat", thermostat.Name);
            Assert.True(await service.DeleteIoTAsync(lampId, device.Id, device.UUID));
            Assert.DoesNotContain(_App.Store.IoTs, i => i.Id == lampId);
            AssertNoPasscodeLogged(device.UUID, start);
        }

        /// <summary>
        /// The passcodes of the 15-second steps from start to now appear in no log line.
        /// </summary>
        private void AssertNoPasscodeLogged(string uuid, DateTime start)
        {
            // Walks 15-second strides from one stride before start to one after now, cutting
            // seconds down to 0, 15, 30 or 45 as the passcode step does. E.g. start 10:30:22
            // checks 10:30:00 (from :07), 10:30:15 (from :22), 10:30:30 (from :37) and on; the
            // extra stride at each end covers steps that touch the edges.
            for (DateTime t = start.AddSeconds(-15); t <= DateTime.UtcNow.AddSeconds(15); t = t.AddSeconds(15))
                Assert.DoesNotContain(Util.GetPasscode(uuid, t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second - t.Second % 15), _App.Output);
        }

        [Fact]
        public async Task Step11_Job08_ViewAssets()
        {
            // After the deletes in Steps 08 to 10, three assets remain, one of each kind, listed
            // with their type and key in this order.
            var page = Show<AssetsPage>(MenuItemType.Assets);
            var vm = (AssetsViewModel)page.BindingContext;
            WaitFor(() => vm.Assets.Count == 3);
            Assert.Equal(new[] { "Login - ada", "CreditCard - 4111111111111111", "IoT - Hall thermostat" }, vm.Assets.Select(a => a.DisplayText));
            Assert.Equal("Select an asset above to see details.", vm.Feedback);

            // Taps row 1, the card, which opens its detail page on the Assets section's stack.
            page.FindByName<ListView>("AssetDeviceMapList").NotifyRowTapped(1, null);
            var card = WaitFor(() => _App.Shown as CreditCardPage);
            Assert.Equal("Visa", ((CreditCardViewModel)card.BindingContext).CardProvider);
            await card.Navigation.PopAsync();

            // A new IoT device is saved without the page's involvement; only the AssetsUpdated
            // push makes the list reload and grow to four.
            Assert.True(await new IoTService().SaveIoTAsync(new IoT { Name = "Door", MacAddress = "00:11:22:33:44:77" }, DeviceService.Device));
            Push(new Dictionary<string, string> { ["AllelioMessageType"] = "AssetsUpdated" });
            WaitFor(() => vm.Assets.Count == 4);
        }

        [Fact]
        public void Step12_Job12_ReceiveEachKindOfRequest()
        {
            // A push with a notification and the UserAction type is queued and shown at once on
            // the Notifications page, and it is also posted in the tray under TrayId with the push
            // text.
            Push(Request("Login", LoginBody), "login-1");
            var vm = (NotificationsViewModel)WaitFor(() => _App.Shown as NotificationsPage).BindingContext;
            WaitFor(() => vm.IsLoginVisible);
            Assert.Equal("Login Request", vm.NotificationType);
            Assert.Equal("Ada Lovelace", vm.FullName);
            Assert.Equal("A request is waiting", NotificationManager.Instance.Tray[TrayId].ContentText);

            // The current request stays until removed, so it is cleared before each new push, or
            // the new one would wait behind it.
            NotificationService.RemoveNotification();
            Push(Request("CCTransaction", "{\"Amount\":\"$12.50\",\"Retailer\":\"shop.example\",\"Card\":\"**** 1111\"}"));
            WaitFor(() => vm.IsCCTransactionVisible);
            Assert.Equal("$12.50", vm.Amount);

            NotificationService.RemoveNotification();
            Push(Request("IoTSettingChange", "{\"Device\":\"Hall thermostat\",\"SettingChange\":\"21 C\"}"));
            WaitFor(() => vm.IsIoTVisible);
            Assert.Equal("21 C", vm.SettingChange);

            NotificationService.RemoveNotification();
            Push(Request("GenericNotification", "{\"NotificationSubType\":\"Delivery\",\"Line1\":\"Parcel at door\"}"));
            WaitFor(() => vm.IsGenericNotificationVisible);
            Assert.Equal("Delivery", vm.NotificationType);
            Assert.Equal("Parcel at door", vm.Line1);
            NotificationService.RemoveNotification();

            // Without AllelioMessageType the push only goes to the tray; nothing is queued until
            // the entry is tapped, as Step14 does.
            var plain = Request("Login", LoginBody);
            plain.Remove("AllelioMessageType");
            Push(plain, text: "Sign-in at shop.example");
            Assert.Null(NotificationService.GetNotification());
            Assert.Equal("Sign-in at shop.example", NotificationManager.Instance.Tray[TrayId].ContentText);
        }
        [Fact]
        public void Step13_Job13_AnswerRequests()
        {
            DateTime start = DateTime.UtcNow;
            var vm = (NotificationsViewModel)_App.Shown.BindingContext;
            string nl = Environment.NewLine;
            // Two requests are pushed back to back; the second waits in the queue until the first
            // is answered.
            Push(Request("Login", LoginBody), "answer-1");
            Push(Request("CCTransaction", "{\"Amount\":\"$99\",\"Retailer\":\"shop.example\"}"), "answer-2");
            WaitFor(() => vm.IsLoginVisible);
            vm.AllowCommand.Execute(null);
            WaitFor(() => vm.IsDefaultVisible && vm.DefaultText == "Message acknowledged successfully.");
            // The answer is stored in the Store under the push's message id.
            Assert.Equal("Allow", _App.Store.NotificationAnswers["answer-1"].Response);

            // The next request follows; another device has answered it already.
            WaitFor(() => vm.IsCCTransactionVisible);
            // An answer already stored for answer-2 makes the server report it as answered; the
            // feedback shows that response and the answering phone with +1 for Canada.
            lock (_App.Store)
                _App.Store.NotificationAnswers["answer-2"] = new ApiServer.NotificationAnswer { Response = "Deny", Country = "Canada", PhoneNumber = "5550199" };
            vm.DenyCommand.Execute(null);
            WaitFor(() => vm.DefaultText == "Message has already been acknowledged." + nl + "Response: Deny" + nl + "Device: +1 5550199.");
            // After that feedback the page goes back to waiting, showing the queue is empty.
            WaitFor(() => vm.DefaultText == "Waiting for Notification");

            // A failed answer keeps the request to be answered again.
            Push(Request("Login", LoginBody), "answer-3");
            WaitFor(() => vm.IsLoginVisible);
            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            // Removing the device from the Store makes the answer call fail; the device is put
            // back so the kept request can show again and be cleared by hand.
            lock (_App.Store)
                _App.Store.Devices.Remove(server);
            vm.AllowCommand.Execute(null);
            WaitFor(() => vm.DefaultText == "Failed to acknowledge notification.");
            lock (_App.Store)
                _App.Store.Devices.Add(server);
            WaitFor(() => vm.IsLoginVisible);
            NotificationService.RemoveNotification();

            // Sent as 57 seconds old and answered 3.5 seconds later, so it is over 60 seconds old
            // by then; Step19 shows a request of 61 seconds is already expired. The app refuses to
            // answer.
            Push(Request("Login", LoginBody, DateTime.UtcNow.AddSeconds(-57)), "answer-4");
            WaitFor(() => vm.IsLoginVisible);
            System.Threading.Thread.Sleep(3500);
            vm.AllowCommand.Execute(null);
            WaitFor(() => vm.DefaultText == "Notification has expired. Please retry operation again.");
            WaitFor(() => vm.DefaultText == "Waiting for Notification");
            // No answer reached the server for the expired request.
            Assert.False(_App.Store.NotificationAnswers.ContainsKey("answer-4"));
            AssertNoPasscodeLogged(DeviceService.Device.UUID, start);
        }

        [Fact]
        public void Step14_Job14_OpenARequestFromTheTray()
        {
            var vm = (NotificationsViewModel)_App.Shown.BindingContext;
            // A tapped notification without a request time is dropped and blocks no later one.
            var untimed = Request("Login", LoginBody);
            // Without the message type and the time tag the push only goes to the tray; tapping
            // its intent hands the request over, and the app drops it for having no time.
            untimed.Remove("AllelioMessageType");
            untimed.Remove(Constants.AllelioMessageDataTags.NotificationTimeUTC);
            Push(untimed, text: "No time");
            NotificationManager.Instance.Tray[TrayId].ContentIntent.Send();
            var data = Request("IoTSettingChange", "{\"Device\":\"Hall thermostat\",\"SettingChange\":\"19 C\"}");
            data.Remove("AllelioMessageType");
            // This tray entry takes the same TrayId, and its request is not queued until tapped.
            Push(data, text: "Thermostat change");
            Assert.Null(NotificationService.GetNotification());

            // Tapping it opens the request on the Notifications page, showing the untimed one left
            // nothing in the queue ahead of it.
            NotificationManager.Instance.Tray[TrayId].ContentIntent.Send();
            WaitFor(() => vm.IsIoTVisible && vm.SettingChange == "19 C");
            NotificationService.RemoveNotification();
        }

        [Fact]
        public void Step15_Job17_PushTokenRefreshReachesTheServer()
        {
            // Called as Firebase would call it on a token refresh; the app sends the new token to
            // the server for the registered device.
            new AllelioFirebaseMessagingService().OnNewToken("refreshed-token");
            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            WaitFor(() => server.Token.Value == "refreshed-token");
            // The device keeps the token the server now holds.
            WaitFor(() => DeviceService.Device.Token.Value == "refreshed-token");
        }

        [Fact]
        public async Task Step16_Job18_DeviceStatusQuery()
        {
            // Changing only the Store record changes the answer, so GetDeviceStatusAsync asks the
            // server on each call.
            Assert.Equal(DeviceStatus.ACTIVE, await DeviceService.GetDeviceStatusAsync());
            ApiServer.Device server = _App.ServerDevice(DeviceService.Device.Id);
            server.Status = DeviceStatus.DISABLED;
            Assert.Equal(DeviceStatus.DISABLED, await DeviceService.GetDeviceStatusAsync());
            // Put back so the later steps run against an active device.
            server.Status = DeviceStatus.ACTIVE;
        }

        [Fact]
        public void Step17_Job19_UrlEntryPrintsTheEncodedAuthority()
        {
            // The printed authority keeps the user info percent-encoded and includes the port, but
            // not the scheme, path or query.
            var activity = new UrlEntryActivity { Intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://ada%20l@shop.example:8443/x?y=1")) };
            activity.PerformCreate(null);
            Assert.Contains("Data: ada%20l@shop.example:8443" + Environment.NewLine, _App.Output);
        }

        /// <summary>
        /// Self-signed RSA 2048 certificate with SHA-256, valid from a day ago to a day ahead,
        /// whose subject and issuer are the given name.
        /// </summary>
        private static X509Certificate2 SelfSigned(string issuer)
        {
            using RSA key = RSA.Create(2048);
            return new CertificateRequest(issuer, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }

        /// <summary>
        /// A service saves a login over TLS to an API stand-in whose certificate names the issuer.
        /// </summary>
        private async Task<bool> SaveOverTls(string issuer, int port)
        {
            using X509Certificate2 certificate = SelfSigned(issuer);
            // Kestrel loads its default certificate from a PFX file, so the certificate and its
            // key are written to a temporary file under the password used below.
            string pfx = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx, "test"));
            // A second server listening on HTTPS only at the given port, with logging off so it
            // adds nothing to Output; it has its own Store.
            var server = ApiServer.ApiServerApp.Build(new[] { "--urls", $"https://127.0.0.1:{port}", "--Kestrel:Certificates:Default:Path=" + pfx, "--Kestrel:Certificates:Default:Password=test", "--Logging:LogLevel:Default=None" });
            await server.StartAsync();
            try
            {
                Models.Device device = DeviceService.Device;
                var store = (ApiServer.Store)server.Services.GetService(typeof(ApiServer.Store));
                // The new Store starts empty, so the app's device is copied in as ACTIVE for the
                // save to be accepted.
                store.Devices.Add(new ApiServer.Device { Id = device.Id, UUID = device.UUID, Status = DeviceStatus.ACTIVE });
                string apiUrl = App.LaunchSettings.ApiUrl;
                // The URL is changed only while the service is built and restored before the call,
                // so this service sends to the TLS server while every other service keeps the
                // normal URL.
                App.LaunchSettings.ApiUrl = $"https://localhost:{port}/";
                var service = new OnlineAccountService();
                App.LaunchSettings.ApiUrl = apiUrl;
                return await service.SaveOnlineAccountAsync(new OnlineAccount { Username = "tls", MerchantSite = "shop.example" }, device);
            }
            finally
            {
                // Runs even when the save throws, so the port is freed.
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task Step18_Job20_OnlyLocalhostCertificatesPassWithErrors()
        {
            // Both certificates are self-signed, so validation reports chain errors; the save
            // succeeds only when the certificate names localhost.
            Assert.True(await SaveOverTls("CN=localhost", 5443));
            Assert.False(await SaveOverTls("CN=shop.example", 5444));

            // A localhost-issued certificate is refused for a server elsewhere.
            using X509Certificate2 certificate = SelfSigned("CN=localhost");
            using HttpClientHandler handler = DependencyService.Get<IHttpClientHandlerService>().GetInsecureHandler();
            // The callback is invoked directly with a localhost certificate and chain errors but a
            // request for api.example.com, and refuses it.
            Assert.False(handler.ServerCertificateCustomValidationCallback(new HttpRequestMessage(HttpMethod.Get, "https://api.example.com/"), certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void Step19_NotificationQueueDropsBodilessExpiredAndUnknownRequests()
        {
            var vm = (NotificationsViewModel)_App.Shown.BindingContext;
            var noBody = Request("Login", LoginBody);
            noBody.Remove(Constants.AllelioMessageDataTags.AllelioBody);
            // AddNotification checks each request as it arrives: one with no body is dropped, so
            // GetNotification returns null.
            NotificationService.AddNotification(noBody);
            Assert.Null(NotificationService.GetNotification());

            // A request 61 seconds old is already expired when added and is dropped.
            NotificationService.AddNotification(Request("Login", LoginBody, DateTime.UtcNow.AddSeconds(-61)));
            Assert.Null(NotificationService.GetNotification());

            // An unknown request type is dropped too, and none of the dropped ones blocks the
            // valid Login request added next.
            NotificationService.AddNotification(Request("Unknown", LoginBody));
            Assert.Null(NotificationService.GetNotification());
            NotificationService.AddNotification(Request("Login", LoginBody));
            WaitFor(() => vm.IsLoginVisible);
            Assert.Equal("Login", NotificationService.GetNotification().Data[Constants.AllelioMessageDataTags.RequestType]);
            NotificationService.RemoveNotification();
        }

        [Fact]
        public void Step20_StatusTextThatIsNoChangeIsNotPublished()
        {
            int published = 0;
            // Counts each DEVICE_STATUS_CHANGE message published during the loop; the finally
            // unsubscribes so later steps are not counted.
            MessagingCenter.Subscribe<AllelioMessage>(this, Constants.MessageChannel.DEVICE_STATUS_CHANGE, m => published++);
            try
            {
                // Texts that must change nothing: a word instead of a number, an unknown code, the
                // current status ("1" while ACTIVE) and empty. The count stays zero and the status
                // stays ACTIVE.
                foreach (string status in new[] { "disabled", "9", "1", "" })
                {
                    DeviceService.PublishDeviceStatusChange(status);
                    DeviceService.UpdateDeviceStatus(status);
                }
                Assert.Equal(0, published);
                Assert.Equal(DeviceStatus.ACTIVE, DeviceService.Device.Status);
            }
            finally
            {
                MessagingCenter.Unsubscribe<AllelioMessage>(this, Constants.MessageChannel.DEVICE_STATUS_CHANGE);
            }
        }

        [Fact]
        public async Task Step21_PasscodeDependsOnUuidAndTimeStepAndIsChecked()
        {
            // The same UUID and 15-second step give the same passcode; another step or another
            // UUID gives a different one.
            string passcode = Util.GetPasscode("uuid-1", 2026, 12, 13, 10, 30, 15);
            Assert.Equal(passcode, Util.GetPasscode("uuid-1", 2026, 12, 13, 10, 30, 15));
            Assert.NotEqual(passcode, Util.GetPasscode("uuid-1", 2026, 12, 13, 10, 30, 30));
            Assert.NotEqual(passcode, Util.GetPasscode("uuid-2", 2026, 12, 13, 10, 30, 15));

            using var client = new HttpClient();
            string url = App.LaunchSettings.ApiUrl + "devices/status/" + DeviceService.Device.Id + "/";
            // The server answers 401 to a passcode made for another UUID and time, and 200 to the
            // one the single-argument overload makes for this device's UUID now.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(url + passcode + "/")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(url + Util.GetPasscode(DeviceService.Device.UUID) + "/")).StatusCode);
        }

        [Fact]
        public void Step22_Job05_DeleteTheDevice()
        {
            var page = Show<DevicePage>(MenuItemType.Device);
            var vm = (DeviceViewModel)page.BindingContext;
            Models.Device device = DeviceService.Device;
            vm.DeleteDeviceCommand.Execute(null);

            // Deletion clears the form; the step waits for FirstName to empty and for IsBusy to
            // end.
            WaitFor(() => vm.FirstName == "" && !vm.IsBusy);
            Assert.Null(_App.ServerDevice(device.Id));
            Assert.Equal("", Preferences.Get("Id", "", "ZendeRio"));
            Assert.Null(DeviceService.Device.Id);
            // The server record, the stored Id and the app's Id are gone, and a new UUID is in
            // place for the next registration or migration.
            Assert.NotEqual(device.UUID, DeviceService.Device.UUID);
            Assert.StartsWith("This device is not registered.", vm.Feedback);
            // Ready for a new registration: country and phone editable.
            Assert.True(page.FindByName<Picker>("PickerCountries").IsEnabled && page.FindByName<Entry>("EntryPhoneNumber").IsEnabled);
            // Country and phone are editable again, and the country is back to the default.
            Assert.Equal(Constants.DEFAULT_COUNTRY, vm.SelectedCountry);
        }

        /// <summary>
        /// Adds a device directly to the Store as a phone registered in the United States, with the
        /// given number and status; the lock matches how the fixture reads Store.
        /// </summary>
        private ApiServer.Device OldPhone(string phone, int status)
        {
            var device = new ApiServer.Device { Id = Guid.NewGuid().ToString(), UUID = Guid.NewGuid().ToString(), FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.com", Country = "United States", PhoneNumber = phone, Status = status };
            lock (_App.Store)
                _App.Store.Devices.Add(device);
            return device;
        }

        [Fact]
        public void Step23_MigrationRefusesEmptyUnknownUnregisteredAndDisabledPhones()
        {
            var page = Show<PhoneMigrationPage>(MenuItemType.Migration);
            var vm = (PhoneMigrationViewModel)page.BindingContext;
            // One phone not yet confirmed and one disabled, for the refusal cases below.
            OldPhone("5550122", DeviceStatus.INACTIVE);
            OldPhone("5550133", DeviceStatus.DISABLED);
            // Maps each input to the start of the expected feedback: empty, no device for the
            // number, an INACTIVE device and a DISABLED one. Only prefixes are compared, as the
            // text goes on with the full number.
            var cases = new Dictionary<string, string>
            {
                [""] = "Please input Phone number before proceeding!",
                ["5550000"] = "No device found for +",
                ["5550122"] = "No device registered for the given +",
                ["5550133"] = "A device for +"
            };
            foreach (var c in cases)
            {
                page.FindByName<Entry>("EntryPhoneNumber").Text = c.Key;
                vm.StartMigrationCommand.Execute(null);
                // Each case must end with IsBusy false before the next input is typed.
                WaitFor(() => vm.Feedback.StartsWith(c.Value) && !vm.IsBusy);
            }
            // After every refusal the Start button is still shown.
            Assert.True(vm.DisplayStartMigrationButton);
        }

        [Fact]
        public void Step24_Job15_MigrateAnOldPhoneToThisOne()
        {
            var page = (PhoneMigrationPage)_App.Shown;
            var vm = (PhoneMigrationViewModel)page.BindingContext;
            ApiServer.Device old = OldPhone("5550111", DeviceStatus.ACTIVE);
            lock (_App.Store)
                _App.Store.Accounts.Add(new ApiServer.OnlineAccount { Id = "grace-1", DeviceId = old.Id, Username = "grace", MerchantSite = "shop.example" });

            // A token refresh before migrating; Step25 checks this token never reaches the log.
            new AllelioFirebaseMessagingService().OnNewToken("migration-token");
            page.FindByName<Picker>("PickerCountries").SelectedItem = "United States";
            page.FindByName<Entry>("EntryPhoneNumber").Text = "5550111";
            // Country and number find the old phone, and the SMS goes to its number with +1 for
            // United States.
            vm.StartMigrationCommand.Execute(null);
            WaitFor(() => vm.DisplayVerifyButton);
            ApiServer.SmsMessage sms = _App.LastSms(old.Id);
            Assert.Equal("+15550111", sms.Phone);
            page.FindByName<Entry>("EntrySMSCode").Text = sms.Code.ToString();
            vm.VerifyCommand.Execute(null);
            WaitFor(() => vm.Feedback == "Congratulations! You device has been successfully migrated.");

            // Migration marks the old record MIGRATED, makes an active record for this phone with
            // the owner's details and UUID, moves the old phone's accounts to it and stores its id
            // and status.
            Assert.Equal(DeviceStatus.MIGRATED, old.Status);
            ApiServer.Device now = _App.ServerDevice(DeviceService.Device.Id);
            Assert.Equal(DeviceStatus.ACTIVE, now.Status);
            Assert.Equal("Ada", now.FirstName);
            Assert.Equal(now.UUID, DeviceService.Device.UUID);
            Assert.Equal("grace", _App.Store.Accounts.Single(a => a.Id == "grace-1").Username);
            Assert.Equal(now.Id, _App.Store.Accounts.Single(a => a.Id == "grace-1").DeviceId);
            Assert.Equal(now.Id, Preferences.Get("Id", "", "ZendeRio"));
            Assert.Equal("1", Preferences.Get("Status", "", "ZendeRio"));
        }

        [Fact]
        public void Step25_Job16_AboutLearnMoreAndLog()
        {
            var page = Show<AboutPage>(MenuItemType.About);
            var vm = (AboutViewModel)page.BindingContext;
            Assert.Equal("Version 1.0", vm.AppVersion);
            vm.OpenWebCommand.Execute(null);
            // Browser.LastOpened is read to check the address the learn-more command opened.
            Assert.Equal("https://www.vendor.example", Browser.LastOpened);

            Button log = page.FindByName<Button>("btnLog");
            Assert.True(log.IsVisible);
            log.SendClicked();
            var logPage = WaitFor(() => _App.Shown as LogPage);
            // The log holds lines from earlier steps but never the token given in Step24.
            Assert.Contains("SaveDeviceLocally succeeded", ((LogViewModel)logPage.BindingContext).Log);
            Assert.DoesNotContain("migration-token", ((LogViewModel)logPage.BindingContext).Log);
        }

        [Fact]
        public void Step26_Job14_LaunchFromTheTrayQueuesTheRequest()
        {
            // With the activity finished, tapping the tray entry has to launch the app anew, and
            // the tapped request is then shown on the Notifications page.
            _App.Activity.Finish();
            var data = Request("GenericNotification", "{\"NotificationSubType\":\"Delivery\",\"Line2\":\"Signed for\"}");
            data.Remove("AllelioMessageType");
            Push(data, text: "Parcel");

            NotificationManager.Instance.Tray[TrayId].ContentIntent.Send();
            var vm = (NotificationsViewModel)WaitFor(() => _App.Shown as NotificationsPage).BindingContext;
            WaitFor(() => vm.IsGenericNotificationVisible && vm.Line2 == "Signed for");
        }
    }
}
