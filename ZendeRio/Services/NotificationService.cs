/*
 * Sends a user's notification responses to the server and holds incoming push messages in a
 * first-in, first-out queue for display. A push payload dictionary becomes an AllelioMessage only
 * if it has a non-empty body, and each queued message sends a DISPLAY signal on the notification
 * MessagingCenter channel. Readers call GetNotification, which throws away expired or undated
 * messages at the head and returns the next live one without removing it. They then call
 * RemoveNotification once that message has been handled.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ZendeRio.Models;
using Xamarin.Forms;
using static ZendeRio.Constants;
using Device = ZendeRio.Models.Device;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeRio.Services.NotificationService))]
namespace ZendeRio.Services
{
    /// <summary>
    /// The assembly attribute registers this class, so callers resolving it through
    /// DependencyService.Get with the default fetch target share one instance and thus one queue.
    /// </summary>
    public class NotificationService : AllelioService
    {
        private IPlatformUtil platformUtil
        {
            get { return DependencyService.Get<IPlatformUtil>(); }
        }

        private Dictionary<string, string> _NotificationIntent = new Dictionary<string, string>();


        public NotificationService()
        {
        }


        /// <summary>
        /// The server's reply is returned as raw text, and an empty string stands for any failure.
        /// </summary>
        public async Task<string> SendNotificationResponse(NotificationResponse notificationResponse, Device device)
        {
            try
            {
                HttpContent content = new StringContent(JsonConvert.SerializeObject(notificationResponse), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(device.UUID);
                var sendNotificationResponseUrl = new Uri(apiUri + "notification/notificationresponse/" + device.Id + "/" + passcode);
                platformUtil.AllelioLog("D", TAG, "SendNotificationResponse - URI: " + apiUri + "notification/notificationresponse/" + device.Id + "/***");
                var response = await client.PostAsync(sendNotificationResponseUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", TAG, "SendNotificationResponse - ResponseCode: " + response.StatusCode.ToString());
                    return string.Empty;
                }
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return string.Empty;
            }
        }


        /// <summary>
        /// A non-generic queue: items are cast back to AllelioMessage on read.
        /// </summary>
        private readonly Queue NotificationsQueue = new Queue();


        /// <summary>
        /// Given a body "Hi", a title "T" and no message id, this queues a message with Body "Hi",
        /// Title "T" and MessageId empty; a payload without a body is dropped.
        /// </summary>
        public void AddNotification(Dictionary<string, string> dict)
        {
            if (dict == null || dict.Count == 0)
                return;

            platformUtil.AllelioLog("I", TAG, string.Format("AddNotification - dict count {0}", dict.Count));

            string msgId = string.Empty;
            string allelioBody = string.Empty;
            string title = string.Empty;

            if (dict.ContainsKey(AllelioMessageDataTags.AllelioBody))
                allelioBody = dict[AllelioMessageDataTags.AllelioBody];

            if (string.IsNullOrWhiteSpace(allelioBody))
                return;

            if (dict.ContainsKey(AllelioMessageDataTags.GoogleMsgId))
                msgId = dict[AllelioMessageDataTags.GoogleMsgId];

            if (dict.ContainsKey(AllelioMessageDataTags.NotificationTitle))
                title = dict[AllelioMessageDataTags.NotificationTitle];

            var notification = new AllelioMessage
            {
                MessageId = msgId,
                Body = allelioBody,
                Title = title,
                Data = new Dictionary<string, string>()
            };
            // Every payload key goes into Data, including those already copied to properties,
            // because GetNotification later reads the time tag from Data.
            foreach (var key in dict.Keys)
            {
                notification.Data.Add(key, dict[key]);
            }
            AddNotification(notification);
        }

        public void AddNotification(AllelioMessage message)
        {
            try
            {
                NotificationsQueue.Enqueue(message);
                // The sender is the DISPLAY value itself, so subscribers must register for its
                // type on the NOTIFICATION channel and then fetch the message through
                // GetNotification.
                MessagingCenter.Send(Constants.NotificationType.DISPLAY, MessageChannel.NOTIFICATION);
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
            }
        }

        /// <summary>
        /// Removes the head, which is the message GetNotification last returned; on an empty queue
        /// it does nothing.
        /// </summary>
        public void RemoveNotification()
        {
            try
            {
                if (NotificationsQueue.Count == 0)
                    return;

                NotificationsQueue.Dequeue();
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
            }
        }

        /// <summary>
        /// Peeks instead of dequeuing, so the same live message is returned until
        /// RemoveNotification is called.
        /// </summary>
        public AllelioMessage GetNotification()
        {
            try
            {
                AllelioMessage notification = null;
                while (NotificationsQueue.Count > 0)
                {
                    notification = (AllelioMessage)NotificationsQueue.Peek();

                    // A message without a readable NotificationTimeUTC is dropped like an expired one.
                    notification.Data.TryGetValue(AllelioMessageDataTags.NotificationTimeUTC, out string notificationTimeUTC);
                    // A missing tag gives a null string, which fails TryParse; with queue [A
                    // without time, B unexpired], A is removed and B is returned but stays queued.
                    if (!long.TryParse(notificationTimeUTC, out long timeUTC) || Util.MessageExpired(timeUTC))
                    {
                        // remove the message from the queue
                        RemoveNotification();
                        // Cleared so that a queue emptied entirely of stale messages returns null
                        // rather than the last one dropped.
                        notification = null;
                    }
                    else
                    {
                        break;
                    }
                }

                return notification;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return null;
            }
        }
    }
}
