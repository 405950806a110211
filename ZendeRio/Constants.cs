using System;
using System.Collections.Generic;
using System.Linq;

namespace ZendeRio
{
    public static class Constants
    {
        //Notification payload data tags
        public static class AllelioMessageDataTags
        {
            //Notification title and body
            public static readonly string NotificationBody = "body";
            public static readonly string NotificationTitle = "title";

            //Socket id for requestor socket. Server maintains SocketId for clients
            public static readonly string SocketId = "SocketId";
            public static readonly string DeviceStatus = "DeviceStatus";

            public static readonly string RequestType = "RequestType";

            public static readonly string GoogleMsgId = "google.message_id";
            public static readonly string GoogleMsgId_iOS = "gcm.message_id";

            public static readonly string AllelioBody = "BentenBody";

            public static readonly string NotificationTimeUTC = "NotificationTimeUTC";

        }

        public static class RequestType
        {
            public static readonly String LoginRequest = "Login";
            public static readonly String CCTransactionRequest = "CCTransaction";
            public static readonly String IoTSettingChangeRequest = "IoTSettingChange";
            public static readonly String GenericNotificationRequest = "GenericNotification";
        }

        //Possible Benten Messages
        public static class AllelioMessageType
        {
            public static readonly string UserAction = "UserAction";
            public static readonly string DeviceStatusChange = "DeviceStatusChange";
            public static readonly string AssetsUpdated = "AssetsUpdated";
        }

        public static class MessageChannel
        {
            //List alert messages received from Notification Hub
            public static readonly string NOTIFICATION = "BentenNotification";

            //Device's FCM token has been updated and must be registered with the Notification Hub
            public static readonly string FCMTOKENREFRESH = "BentenFCMTokenRefresh";

            //Notifies ForAssetsPage to add an asset that was added from another page.
            // Used for situations where a page is pushed before the ForAssetsPage instance is created and isn't subscribed to the channel.
            public static readonly string FOR_ASSETS_VIEW_MODEL_ADD = "ForAssetsViewModel_Add";

            //Notifies ForAssetsPage to delete an asset that was deleted from another page
            public static readonly string FOR_ASSETS_VIEW_MODEL_DELETE = "ForAssetsViewModel_Delete";

            // Notifies ForAssetsPage to cause a refresh. Used for situations, like deleting a device,
            // where we want the last page before ForAssetsPage to force a refresh.
            public static readonly string FOR_ASSETS_PAGE_REFRESH = "ForAssetsPage_Refresh";

            //Notifies to pages when the Device status in changed in server
            public static readonly string DEVICE_STATUS_CHANGE = "DeviceStatusChange";

            //Notifies to pages when the Device Assets are updated
            public static readonly string ASSETS_UPDATED_CHANGE = "AssetsUpdatedChange";

            //sent to MainPageViewModel so that it knows what Device Auth code was sent with login
            public static readonly string DEVICE_AUTH_CODE = "DeviceAuthCode";

            //sent to MainPageViewModel so it can switch between assets and login/logout pages during login/logout
            public static readonly string SWITCH_PAGE = "SwitchPage";
        }

        public static class AllelioDelays
        {
            public static readonly int NOTIFICATION_DISPLAY_DELAY = 5000; // in milliseconds
        }

        public static class ViewNames
        {
            public static readonly string ABOUT_PAGE = "About";
            public static readonly string ASSETS_PAGE = "Assets";
            public static readonly string DEVICE_PAGE = "Device";
            public static readonly string NOTIFICATION_PAGE = "Notification";
            public static readonly string PHONE_MIGRATION_PAGE = "PhoneMigration";
        }

        public static class NotificationType
        {
            public static readonly string DISPLAY = "Display";
        }


        public static string TAG { get; } = "Benten";
        public static readonly string SUCCESS = "Success";

        public static string DEFAULT_COUNTRY = "United States";

        public static int MAX_SMS_TIMEOUT = 59;

        public static int NOTIFICATION_EXPIRY_SECONDS = 60;

        //Firebase tags
        public static string[] SubscriptionTags { get; set; } = new string[] { "default" };
        public static String FCMTemplateBody { get; set; } = @"{""data"":{""message"":""$(messageParam)""}}";

        //Apple Push Notification tags
        public static string APNTemplateBody { get; set; } = @"{""aps"":{""alert"":""$(messageParam)""}}";
    }
}
