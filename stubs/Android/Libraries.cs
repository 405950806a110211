// Stand-in for the Android libraries the head uses: AndroidX (AppCompat, Core), Firebase (Iid,
// Messaging), Google Play services, Skor.Controls and Uniforms.Misc.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public static class AppCompatDelegate
    {
        public const int ModeNightNo = 1;

        public static int DefaultNightMode { get; set; }
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _Notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _Notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _Notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _Notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _Notification.ContentText = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _Notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _Notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Returns the same Notification on every call, so a setter called after Build changes
            /// notifications already built; AndroidX builds a new one each time.
            /// </summary>
            public Notification Build() => _Notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Play services are always present here.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// Always false in this stub; Play services answers true for codes the user can fix, such
        /// as a missing or outdated install.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;

        /// <summary>
        /// Gives "Error " and the number in this stub, where Play services gives the code's name.
        /// </summary>
        public string GetErrorString(int errorCode) => "Error " + errorCode;
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// This install's push token: made on first use and kept in the app's data folder.
        /// </summary>
        public string Token
        {
            get
            {
                // Never null in this stub; Firebase gets the token from its servers and can return
                // null until one has been issued.
                string path = Path.Combine(Android.App.Application.Context.FilesDir, "push_token");
                if (!File.Exists(path))
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(path);
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private Notification _Notification;

        public IDictionary<string, string> Data { get; private set; } = new Dictionary<string, string>();
        public string MessageId { get; private set; }
        public string MessageType { get; private set; }
        public int Priority { get; private set; }
        public long SentTime { get; private set; }
        public string To { get; private set; }
        public string From { get; private set; }

        /// <summary>
        /// Null when the message carries no notification part.
        /// </summary>
        public Notification GetNotification() => _Notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly RemoteMessage _Message = new RemoteMessage();

            public Builder(string to)
            {
                _Message.To = to;
                _Message.SentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }

            public Builder AddData(string key, string value)
            {
                _Message.Data[key] = value;
                return this;
            }

            public Builder SetMessageId(string messageId)
            {
                _Message.MessageId = messageId;
                return this;
            }

            public Builder SetMessageType(string messageType)
            {
                _Message.MessageType = messageType;
                return this;
            }

            public Builder SetNotification(string title, string body)
            {
                _Message._Notification = new Notification { Title = title, Body = body };
                return this;
            }

            public RemoteMessage Build() => _Message;
        }
    }
}

namespace Skor.Controls.Droid
{
    public static class Controls
    {
        public static void Init()
        {
        }
    }
}

namespace Uniforms.Misc.Droid
{
    public static class ScreenUtils
    {
        public static void Init()
        {
        }
    }

    public static class ImageUtils
    {
        public static void Init()
        {
        }
    }

    public static class TextUtils
    {
        public static void Init()
        {
        }
    }
}
