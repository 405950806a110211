/*
 * Shows one stored notification at a time and sends the user's Allow or Deny answer for it. A
 * MessagingCenter subscription made in the constructor calls DisplayNotification, which takes the
 * current notification from NotificationService, keeps it in MsgBeingDisplayed and picks one of
 * four display methods by its request type. Each display method fills the bound properties and
 * turns on exactly one panel flag. The Allow and Deny commands check expiry, send the answer
 * through SendMessage, show the result text for a fixed delay, then call DisplayNotification
 * again. IsBusy disables both commands while an answer is being sent, and unknown or unreadable
 * notifications are removed and skipped.
 */
using ZendeRio.Models;
using ZendeRio.Services;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZendeRio.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        /// <summary>
        /// The notification currently on screen, set only by DisplayNotification and read by the
        /// Allow and Deny paths to build the answer and check expiry. Null means the default text
        /// is showing, and both responses then return without doing anything.
        /// </summary>
        AllelioMessage MsgBeingDisplayed;

        /// <summary>
        /// These service properties are resolved through DependencyService on every access rather
        /// than stored in a field.
        /// </summary>
        private IPlatformUtil PlatformUtil => DependencyService.Get<IPlatformUtil>();

        DeviceService DeviceService => DependencyService.Get<DeviceService>();

        NotificationService NotificationService => DependencyService.Get<NotificationService>();

        CountryCodeService CountryCodeService => DependencyService.Get<CountryCodeService>();

        private bool _IsBusy;
        /// <summary>
        /// Besides raising the change, the setter re-evaluates both commands' CanExecute, since
        /// each command is enabled only while IsBusy is false; without these calls the buttons
        /// would keep their old enabled state during a send.
        /// </summary>
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                SetProperty(ref _IsBusy, value);
                AllowCommand.ChangeCanExecute();
                DenyCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Every display method sets all five Is...Visible flags and turns on exactly one of them,
        /// so only one panel is shown at a time.
        /// </summary>
        private bool _IsDefaultVisible = false;
        public bool IsDefaultVisible
        {
            get => _IsDefaultVisible;
            set => SetProperty(ref _IsDefaultVisible, value);
        }

        /// <summary>
        /// Shown when the service has no notification, unless DisplayDefaultMessage replaces it
        /// with a device-status text.
        /// </summary>
        private static readonly string DEFAULT_MESSAGE = "Waiting for Notification";
        private string _DefaultText = string.Empty;
        public string DefaultText
        {
            get => _DefaultText;
            set => SetProperty(ref _DefaultText, value);
        }

        private bool _IsLoginVisible = false;
        public bool IsLoginVisible
        {
            get => _IsLoginVisible;
            set => SetProperty(ref _IsLoginVisible, value);
        }

        private string _NotificationType = string.Empty;
        public string NotificationType
        {
            get => _NotificationType;
            set => SetProperty(ref _NotificationType, value);
        }

        private string _FullName = string.Empty;
        public string FullName
        {
            get => _FullName;
            set => SetProperty(ref _FullName, value);
        }

        private string _Username = string.Empty;
        public string Username
        {
            get => _Username;
            set => SetProperty(ref _Username, value);
        }

        /// <summary>
        /// Shape of a login request's JSON body; Json.NET fills these by property name, and fields
        /// missing from the body stay null.
        /// </summary>
        private class LoginMessageData
        {
            public string FullName { get; set; }
            public string Username { get; set; }
            public string MerchantSite { get; set; }
        }

        private bool _IsCCTransactionVisible = false;
        public bool IsCCTransactionVisible
        {
            get => _IsCCTransactionVisible;
            set => SetProperty(ref _IsCCTransactionVisible, value);
        }

        private string _Amount = string.Empty;
        public string Amount
        {
            get => _Amount;
            set => SetProperty(ref _Amount, value);
        }

        private string _CardNumber = string.Empty;
        public string CardNumber
        {
            get => _CardNumber;
            set => SetProperty(ref _CardNumber, value);
        }

        /// <summary>
        /// Shape of a card transaction body; Retailer supplies the icon domain and CardLogoUri is
        /// copied to the bound property as given.
        /// </summary>
        private class CCTransactionData
        {
            public string Amount { get; set; }
            public string Retailer { get; set; }
            public string Card { get; set; }
            public string CardLogoUri { get; set; }
        }

        private bool _IsIoTVisible = false;
        public bool IsIoTVisible
        {
            get => _IsIoTVisible;
            set => SetProperty(ref _IsIoTVisible, value);
        }

        private string _IoTName = string.Empty;
        public string IoTName
        {
            get => _IoTName;
            set => SetProperty(ref _IoTName, value);
        }

        private string _SettingChange = string.Empty;
        public string SettingChange
        {
            get => _SettingChange;
            set => SetProperty(ref _SettingChange, value);
        }

        /// <summary>
        /// Shape of a device setting change body, read by DisplayIoTSettingChangeMessage.
        /// </summary>
        private class IoTSettingChangeData
        {
            public string Device { get; set; }
            public string SettingChange { get; set; }
        }

        private bool _IsGenericNotificationVisible = false;
        public bool IsGenericNotificationVisible
        {
            get => _IsGenericNotificationVisible;
            set => SetProperty(ref _IsGenericNotificationVisible, value);
        }

        private string _Line1 = string.Empty;
        public string Line1
        {
            get => _Line1;
            set => SetProperty(ref _Line1, value);
        }

        private string _Line2 = string.Empty;
        public string Line2
        {
            get => _Line2;
            set => SetProperty(ref _Line2, value);
        }

        private string _Line3 = string.Empty;
        public string Line3
        {
            get => _Line3;
            set => SetProperty(ref _Line3, value);
        }

        /// <summary>
        /// Shape of a generic notification body; NotificationSubType becomes the header text
        /// instead of a fixed label.
        /// </summary>
        private class GenericNotification
        {
            public string SourceSite { get; set; }
            public string NotificationSubType { get; set; }
            public string Line1 { get; set; }
            public string Line2 { get; set; }
            public string Line3 { get; set; }
        }

        /// <summary>
        /// Local-time text of the notification time, set by each typed display method but not by
        /// DisplayDefaultMessage.
        /// </summary>
        private string _ReceivedAt = string.Empty;
        public string ReceivedAt
        {
            get => _ReceivedAt;
            set => SetProperty(ref _ReceivedAt, value);
        }

        /// <summary>
        /// Shared by the login, transaction and generic displays; it holds an icon address built
        /// from the site domain in the message body.
        /// </summary>
        private string _MerchantSiteUri = string.Empty;
        public string MerchantSiteUri
        {
            get => _MerchantSiteUri;
            set => SetProperty(ref _MerchantSiteUri, value);
        }

        private string _CardLogoUri = string.Empty;
        public string CardLogoUri
        {
            get => _CardLogoUri;
            set => SetProperty(ref _CardLogoUri, value);
        }

        private string _IoTLogoUri = string.Empty;
        public string IoTLogoUri
        {
            get => _IoTLogoUri;
            set => SetProperty(ref _IoTLogoUri, value);
        }

        /// <summary>
        /// Screen width less 10, so a screen width of 400 gives 390; FrameHeight repeats the value,
        /// which makes the frame square.
        /// </summary>
        public int FrameWidth => App.ScreenWidth - 10;

        public int FrameHeight => FrameWidth;

        public Command AllowCommand { get; }

        public Command DenyCommand { get; }

        /// <summary>
        /// The subscription starts here, so notifications sent on the channel are handled from
        /// construction onwards, and both commands start enabled because IsBusy is false.
        /// </summary>
        public NotificationsViewModel()
        {
            AllowCommand = new Command(async () => await AllowResponse(), () => !IsBusy);
            DenyCommand = new Command(async () => await DenyResponse(), () => !IsBusy);
            Title = "Notifications";
            NotificationSubscription();
        }

        /// <summary>
        /// After the answer is sent, whether it succeeded or failed, DisplayNotification refreshes
        /// the screen from the service's current notification.
        /// </summary>
        private async Task AllowResponse()
        {
            if (MsgBeingDisplayed is null) return;
            // An expired request is not sent: the expiry text shows for the display delay, then
            // DisplayNotification drops it and shows the next stored notification.
            if (Util.MessageExpired(Convert.ToInt64(MsgBeingDisplayed.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC])))
            {
                DisplayDefaultMessage("Notification has expired. Please retry operation again.");
                await Task.Delay(Constants.AllelioDelays.NOTIFICATION_DISPLAY_DELAY);
                DisplayNotification();
                return;
            }
            await ProcessResponse("Allow");
            DisplayNotification();
        }

        /// <summary>
        /// Same path as AllowResponse; only the answer text passed on differs.
        /// </summary>
        private async Task DenyResponse()
        {
            if (MsgBeingDisplayed is null) return;
            if (Util.MessageExpired(Convert.ToInt64(MsgBeingDisplayed.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC])))
            {
                DisplayDefaultMessage("Notification has expired. Please retry operation again.");
                await Task.Delay(Constants.AllelioDelays.NOTIFICATION_DISPLAY_DELAY);
                DisplayNotification();
                return;
            }
            await ProcessResponse("Deny");
            DisplayNotification();
        }

        /// <summary>
        /// Sends the answer and turns the reply into text that DisplayDefaultMessage shows for
        /// NOTIFICATION_DISPLAY_DELAY before the caller moves on. An empty or blank reply gives the
        /// failure text, and RemoveNotification is not called in that case. SendMessage returns
        /// such a reply when it fails or is already busy.
        /// </summary>
        private async Task ProcessResponse(string response)
        {
            string message;
            string responseBody = await SendMessage(MsgBeingDisplayed, response);
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                message = "Failed to acknowledge notification.";
            }
            else
            {
                // The reply names the device whose answer was recorded. If its country and phone
                // number match this device, this answer was accepted. Otherwise the text reports
                // an earlier answer with that device's details: dialing code "44" and number "123"
                // give "Device: +44 123.".
                UserNotificationResponse userResponse = JsonConvert.DeserializeObject<UserNotificationResponse>(responseBody);
                if (userResponse.Country.Equals(DeviceService.Device.Country) && userResponse.PhoneNumber.Equals(DeviceService.Device.PhoneNumber))
                {
                    message = "Message acknowledged successfully.";
                }
                else
                {
                    string countryCode = await CountryCodeService.GetCountryCode(userResponse.Country);
                    message = "Message has already been acknowledged." +
                        System.Environment.NewLine + "Response: " + userResponse.Response +
                        System.Environment.NewLine + "Device: +" + countryCode + " " + userResponse.PhoneNumber + ".";
                }
                // Called for any non-empty reply, whether this device's answer or an earlier one
                // was recorded.
                NotificationService.RemoveNotification();
            }
            // If the device is not active, its status text replaces the result text here.
            DisplayDefaultMessage(message);
            await Task.Delay(Constants.AllelioDelays.NOTIFICATION_DISPLAY_DELAY);
        }
        /// <summary>
        /// Sets IsBusy for the whole call, which disables both commands; a second call while busy
        /// returns an empty string at once. Any exception is logged and also mapped to an empty
        /// string, so callers see one failure signal. The finally block clears IsBusy on every
        /// path.
        /// </summary>
        private async Task<string> SendMessage(AllelioMessage message, string response)
        {
            if (IsBusy) return string.Empty;
            IsBusy = true;

            try
            {
                NotificationResponse notificationResponse = new NotificationResponse
                {
                    MessageId = message.MessageId,
                    Response = response,
                    SocketId = message?.Data[Constants.AllelioMessageDataTags.SocketId]
                };
                return await NotificationService.SendNotificationResponse(notificationResponse, DeviceService.Device);
            }
            catch (Exception e)
            {
                PlatformUtil.AllelioLog("E", Constants.TAG, e.Message);
                return string.Empty;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shape of the reply JSON: the answer that was recorded, plus the country and phone number
        /// of the device that gave it.
        /// </summary>
        private class UserNotificationResponse
        {
            public string Response { get; set; }
            public string Country { get; set; }
            public string PhoneNumber { get; set; }
        }

        /// <summary>
        /// The string payload is not used, because each message on the NOTIFICATION channel only
        /// triggers a refresh. Messages are ignored unless the device status is ACTIVE. Otherwise
        /// the current notification is displayed and a SWITCH_PAGE message asks for the
        /// notification page.
        /// </summary>
        private void NotificationSubscription()
        {
            MessagingCenter.Subscribe<string>(this, Constants.MessageChannel.NOTIFICATION, (notificationType) =>
            {
                if (DeviceService.Device.Status != DeviceStatus.ACTIVE)
                    return;
                DisplayNotification();
                MessagingCenter.Send(Constants.ViewNames.NOTIFICATION_PAGE, Constants.MessageChannel.SWITCH_PAGE);
            });
        }

        /// <summary>
        /// Public so other code can refresh the display. A null result from GetNotification means
        /// nothing is stored, and the default text is shown. An unknown request type, or any
        /// exception while reading or deserializing the message, removes the current notification
        /// and calls this method again for the next one, repeating for each bad message in turn.
        /// </summary>
        public void DisplayNotification()
        {
            try 
            {
                MsgBeingDisplayed = NotificationService.GetNotification();
                if (MsgBeingDisplayed == null)
                {
                    DisplayDefaultMessage(DEFAULT_MESSAGE);
                    return;
                }
                // A null request type throws on Equals and lands in the catch block, which removes
                // the message just as the unknown-type branch does.
                string requestType = MsgBeingDisplayed?.Data[Constants.AllelioMessageDataTags.RequestType];
                if (requestType.Equals(Constants.RequestType.LoginRequest))
                    DisplayLoginMessage(MsgBeingDisplayed);
                else if (requestType.Equals(Constants.RequestType.CCTransactionRequest))
                    DisplayCCTransactionMessage(MsgBeingDisplayed);
                else if (requestType.Equals(Constants.RequestType.IoTSettingChangeRequest))
                    DisplayIoTSettingChangeMessage(MsgBeingDisplayed);
                else if (requestType.Equals(Constants.RequestType.GenericNotificationRequest))
                    DisplayGenericNotificationMessage(MsgBeingDisplayed);
                else
                {
                    NotificationService.RemoveNotification();
                    DisplayNotification();
                }
            }
            catch (Exception e)
            {
                PlatformUtil.AllelioLog("E", Constants.TAG, e.Message);
                NotificationService.RemoveNotification();
                DisplayNotification();
            }
        }

        /// <summary>
        /// Device status takes priority over the given text. MIGRATED, DISABLED, INACTIVE and
        /// UN_INITIALIZED each replace it with a fixed explanation, and any other status, such as
        /// ACTIVE, shows the text passed in. All typed panels are hidden.
        /// </summary>
        private void DisplayDefaultMessage(string message)
        {
            NotificationType = "Allelio Message";
            if (DeviceService.Device.Status == DeviceStatus.MIGRATED)
                message = "This device has been migrated and hence cannot receive further notifications.";
            else if (DeviceService.Device.Status == DeviceStatus.DISABLED)
                message = "This device has been disabled. It cannot receive further notifications.";
            else if (DeviceService.Device.Status == DeviceStatus.INACTIVE || DeviceService.Device.Status == DeviceStatus.UN_INITIALIZED)
                message = "This device has not been activated yet. Please activate the device to receive notifications";
            DefaultText = message;
            IsDefaultVisible = true;
            IsLoginVisible = false;
            IsCCTransactionVisible = false;
            IsIoTVisible = false;
            IsGenericNotificationVisible = false;
        }

        /// <summary>
        /// NotificationTimeUTC is read as a tick count. new DateTime(long) gives Kind Unspecified,
        /// which ToLocalTime treats as UTC, so ReceivedAt shows the time in the phone's zone. Null
        /// name fields become empty strings, and a body that fails to deserialize throws into
        /// DisplayNotification's catch, which drops the message.
        /// </summary>
        private void DisplayLoginMessage(AllelioMessage message)
        {
            NotificationType = "Login Request";
            LoginMessageData loginMessageData = JsonConvert.DeserializeObject<LoginMessageData>(message.Body);
            DateTime notificationTime = new DateTime(Convert.ToInt64(message.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC]));
            FullName = loginMessageData.FullName ?? "";
            Username = loginMessageData.Username ?? "";
            // The merchant domain is placed into a fixed query string that asks for a 64-pixel
            // icon; a null domain yields an empty domain parameter, because string concatenation
            // treats null as empty.
            MerchantSiteUri = "https://s2.googleusercontent.com/s2/favicons?domain=" + loginMessageData.MerchantSite + "&sz=64";
            ReceivedAt = $"{notificationTime.ToLocalTime()}";

            IsDefaultVisible = false;
            IsLoginVisible = true;
            IsCCTransactionVisible = false;
            IsIoTVisible = false;
            IsGenericNotificationVisible = false;
        }

        /// <summary>
        /// Uses the same time handling as the login display. The retailer domain feeds the shared
        /// icon address, and CardLogoUri is copied without the empty-string default used for the
        /// amount and card number.
        /// </summary>
        private void DisplayCCTransactionMessage(AllelioMessage message)
        {
            NotificationType = "Transaction Request";
            CCTransactionData transactionData = JsonConvert.DeserializeObject<CCTransactionData>(message.Body);
            DateTime notificationTime = new DateTime(Convert.ToInt64(message.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC]));
            MerchantSiteUri = "https://s2.googleusercontent.com/s2/favicons?domain=" + transactionData.Retailer + "&sz=64";
            Amount = transactionData.Amount ?? "";
            CardNumber = transactionData.Card ?? "";
            CardLogoUri = transactionData.CardLogoUri;
            ReceivedAt = $"{notificationTime.ToLocalTime()}";

            IsDefaultVisible = false;
            IsLoginVisible = false;
            IsCCTransactionVisible = true;
            IsIoTVisible = false;
            IsGenericNotificationVisible = false;
        }

        /// <summary>
        /// Uses one fixed logo address instead of one derived from the message; the device name and
        /// setting text become empty strings when missing.
        /// </summary>
        private void DisplayIoTSettingChangeMessage(AllelioMessage message)
        {
            NotificationType = "Setting Change";
            IoTSettingChangeData ioTSettingChangeData = JsonConvert.DeserializeObject<IoTSettingChangeData>(message.Body);
            DateTime notificationTime = new DateTime(Convert.ToInt64(message.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC]));
            IoTLogoUri = "https://www.vendor-site.example/images/iot_logo_64.png";
            IoTName = ioTSettingChangeData.Device ?? "";
            SettingChange = ioTSettingChangeData.SettingChange ?? "";
            ReceivedAt = $"{notificationTime.ToLocalTime()}";

            IsDefaultVisible = false;
            IsLoginVisible = false;
            IsCCTransactionVisible = false;
            IsIoTVisible = true;
            IsGenericNotificationVisible = false;
        }

        /// <summary>
        /// The header comes from the body's NotificationSubType, and the three lines are copied as
        /// given; a debug log entry marks each generic display.
        /// </summary>
        private void DisplayGenericNotificationMessage(AllelioMessage message)
        {
            PlatformUtil.AllelioLog("D", Constants.TAG, "DisplayGenericNotificationMessage");
            GenericNotification genericNotification = JsonConvert.DeserializeObject<GenericNotification>(message.Body);
            NotificationType = genericNotification.NotificationSubType;
            DateTime notificationTime = new DateTime(Convert.ToInt64(message.Data[Constants.AllelioMessageDataTags.NotificationTimeUTC]));
            MerchantSiteUri = "https://s2.googleusercontent.com/s2/favicons?domain=" + genericNotification.SourceSite + "&sz=64";
            Line1 = genericNotification.Line1;
            Line2 = genericNotification.Line2;
            Line3 = genericNotification.Line3;
            ReceivedAt = $"{notificationTime.ToLocalTime()}";

            IsDefaultVisible = false;
            IsLoginVisible = false;
            IsCCTransactionVisible = false;
            IsIoTVisible = false;
            IsGenericNotificationVisible = true;
        }
    }
}
