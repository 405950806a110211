// Stand-in for Android.App: activities and services with the framework's lifecycle entry points,
// the application context, notification channels, the notification tray and pending intents.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    /// <summary>
    /// The Perform* methods are the framework's entry points: each calls the lifecycle method that
    /// Android calls at that step. Created activities count as running until they finish.
    /// </summary>
    public class Activity : Context
    {
        private static readonly List<Activity> _Running = new List<Activity>();

        public Intent Intent { get; set; }

        public void PerformCreate(Bundle savedInstanceState)
        {
            lock (_Running)
                _Running.Add(this);
            OnCreate(savedInstanceState);
        }

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish()
        {
            lock (_Running)
                _Running.Remove(this);
        }

        /// <summary>
        /// What starting an activity with this intent does: a running instance of the named activity
        /// gets OnNewIntent; otherwise a new one is created and brought to the front with it.
        /// </summary>
        internal static void Start(Intent intent)
        {
            Activity running;
            lock (_Running)
                running = _Running.LastOrDefault(a => a.GetType() == intent.Component);
            if (running != null)
            {
                running.PerformNewIntent(intent);
                return;
            }
            Activity activity = (Activity)System.Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    /// <summary>
    /// The system's notification service: the channels created and the tray of posted
    /// notifications, by id.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager Instance { get; } = new NotificationManager();

        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public Dictionary<int, Notification> Tray { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
            {
                Channels.RemoveAll(c => c.Id == channel.Id);
                Channels.Add(channel);
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (Tray)
                Tray[id] = notification;
            Console.WriteLine($"Notification {id} [{notification.ChannelId}]: {notification.ContentTitle} - {notification.ContentText}");
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        private readonly Intent _Intent;
        private readonly PendingIntentFlags _Flags;
        private bool _Sent;

        private PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            _Intent = intent;
            _Flags = flags;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }

        /// <summary>
        /// What a tap on the notification does: starts the activity with the intent. A one-shot
        /// intent can be sent once.
        /// </summary>
        public void Send()
        {
            if (_Sent && _Flags.HasFlag(PendingIntentFlags.OneShot))
                throw new CanceledException();
            _Sent = true;
            Activity.Start(_Intent);
        }

        public class CanceledException : Exception
        {
        }
    }
}
