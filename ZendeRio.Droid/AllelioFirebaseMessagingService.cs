using Android.App;
using Android.Content;

using Firebase.Messaging;

using AndroidX.Core.App;

using ZendeRio.Models;
using ZendeRio.Services;

using System.Collections.Generic;

namespace ZendeRio.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class AllelioFirebaseMessagingService : FirebaseMessagingService
    {
        private IPlatformUtil platformUtil { get { return Xamarin.Forms.DependencyService.Get<IPlatformUtil>(); } }
        private NotificationService _notificationService { get { return Xamarin.Forms.DependencyService.Get<NotificationService>(); } }        
        public override void OnNewToken(string refreshedToken)
        {
            LogInformation("I", "OnNewToken", "Received New Token");

            Xamarin.Forms.MessagingCenter.Send(refreshedToken, Constants.MessageChannel.FCMTOKENREFRESH);
        }
        
        public override void OnMessageReceived(RemoteMessage msg)
        {
            string allelioMsgType = msg.Data.ContainsKey("AllelioMessageType") ? msg.Data["AllelioMessageType"] : null;
            
            // If the message is not a valid AllelioMessageType then invoke the base method
            // and return. This is typically always a notification message, but this check
            // is to maintain compatability with other type of messages which are not Allelio
            // notification messages.
            if (string.IsNullOrWhiteSpace(allelioMsgType))
            {
                // Process the message and post a notification to Android
                base.OnMessageReceived(msg);
                SendNotification(msg.GetNotification()?.Body, msg.Data);
                return;
            }

            string body = string.Empty;
            if (msg.Data.ContainsKey(Constants.AllelioMessageDataTags.AllelioBody))
                body = msg.Data[Constants.AllelioMessageDataTags.AllelioBody];
            
            var allelioMsg = new AllelioMessage
                            {
                                MessageId = msg.MessageId,
                                MessageType = msg.MessageType,
                                Priority = msg.Priority,
                                SentTime = msg.SentTime,
                                To = msg.To,
                                From = msg.From,
                                Body = body,
                                Title = msg.GetNotification()?.Title,
                                Data = new Dictionary<string, string>(msg.Data)
                            };

            if (allelioMsgType.Equals(Constants.AllelioMessageType.UserAction))
            {
                // Process Allelio message type.
                ProcessUserActionMessage(allelioMsg);

                // Send a Notification
                SendNotification(msg.GetNotification()?.Body, msg.Data);
            }
            else if (allelioMsgType.Equals(Constants.AllelioMessageType.DeviceStatusChange))
            {
                ProcessDeviceStatusChangeMessage(allelioMsg);
            }
            else if (allelioMsgType.Equals(Constants.AllelioMessageType.AssetsUpdated))
            {
                ProcessAssetsUpdatedChangeMessage();
            }
            else
                LogInformation("I", "OnMessageReceived", "Received invalid AllelioMessageType " + allelioMsgType);
        }

        /// <summary>
        /// Method to process message from the server and add it to the list
        /// that is shown in the notification list view. This method this won't
        /// be invoked unless the app is running in the foreground.
        /// </summary>
        /// <param name="allelioMsg"> Allelio messsage from the server</param>
        private void ProcessUserActionMessage(AllelioMessage allelioMsg)
        {
            _notificationService.AddNotification(allelioMsg);
        }

        /// <summary>
        /// Method to process Allelio message where the device thumbstone value has changed.
        /// </summary>
        /// <param name="allelioMsg">Allelio message sent from the server</param>
        private void ProcessDeviceStatusChangeMessage(AllelioMessage allelioMsg)
        {
            LogInformation("I", "ProcessDeviceStatusChangeMessage", "Sending " + Constants.MessageChannel.DEVICE_STATUS_CHANGE + " message");
            Xamarin.Forms.MessagingCenter.Send(allelioMsg, Constants.MessageChannel.DEVICE_STATUS_CHANGE);
        }

        /// <summary>
        /// Method to process Allelio message where the assets version for the device has changed.
        /// </summary>
        private void ProcessAssetsUpdatedChangeMessage()
        {
            LogInformation("I", "ProcessAssetsUpdatedChangeMessage", "Sending " + Constants.MessageChannel.ASSETS_UPDATED_CHANGE + " message");
            Xamarin.Forms.MessagingCenter.Send(string.Empty, Constants.MessageChannel.ASSETS_UPDATED_CHANGE);
        }

        /// <summary>
        /// This method is used when the notification is received 
        /// while the app is in the background on the device.
        /// </summary>
        /// <param name="messageBody">Allelio message</param>
        /// <param name="data">Notification data</param>
        void SendNotification(string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon_small)
                .SetContentTitle("Allelio Notification")
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
        
        void LogInformation(string level, string methodName, object information)
        {
            platformUtil.AllelioLog(level, Constants.TAG, $"Method name: {methodName} - Information: {information}");
        }
    }
}
