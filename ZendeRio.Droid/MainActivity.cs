/*
 * Hosts the Xamarin.Forms app as the single launcher activity and turns notification taps into
 * stored notifications. OnCreate sets up the platform libraries, creates the notification channel,
 * loads App, subscribes to FCM token refresh messages and forwards the current token, then hands
 * any launch extras to the notification service. A later tap on a notification arrives through
 * OnNewIntent, which rebuilds an AllelioMessage from the intent extras. PlatformUtil, registered
 * with the dependency service, maps one-letter levels to Android log calls and reads the app
 * version name.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using Firebase.Iid;

using Android.Gms.Common;

using Xamarin.Essentials;

using Xamarin.Forms;

using Android.Content.PM;

using AndroidX.AppCompat.App;

using ZendeRio.Services;
using ZendeRio.Models;

using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeRio.Droid.PlatformUtil))]
namespace ZendeRio.Droid
{
    [Activity(Label = "ZendeRio", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The messaging service builds its notifications with this ID, so it must match the
        /// channel created in CreateNotificationChannel or nothing shows on API 26 and above.
        /// </summary>
        internal static readonly string CHANNEL_ID = "Allelio_Channel_Id";
        /// <summary>
        /// Serves as both the pending-intent request code and the notification ID, so a new
        /// notification replaces the one already shown.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;

        private PlatformUtil platformUtil = new PlatformUtil();

        public const string TAG = "Allelio"; 
        private DeviceService _DeviceService { get => DependencyService.Get<DeviceService>(); }
        private NotificationService AllelioNotificationService { get => DependencyService.Get<NotificationService>(); }        

        /// <summary>
        /// With the single-instance launch mode, a tap on a notification while the activity exists
        /// is delivered here instead of starting a new activity. An intent without extras goes
        /// straight to the base call and adds no notification.
        /// </summary>
        protected override void OnNewIntent(Intent intent) 
        {
            platformUtil.AllelioLog("I", TAG, "OnNewIntent");

            if (intent.Extras == null)
            {
                base.OnNewIntent(intent);
                return;
            }

            // Each of the three known tags falls back to an empty string when it is absent from
            // the extras.
            string messageId = string.Empty;
            if (intent.Extras.ContainsKey(Constants.AllelioMessageDataTags.GoogleMsgId))
                messageId = intent.Extras.GetString(Constants.AllelioMessageDataTags.GoogleMsgId);

            string body = string.Empty;
            if (intent.Extras.ContainsKey(Constants.AllelioMessageDataTags.AllelioBody))
                body = intent.Extras.GetString(Constants.AllelioMessageDataTags.AllelioBody);

            string title = string.Empty;
            if (intent.Extras.ContainsKey(Constants.AllelioMessageDataTags.NotificationTitle))
                title = intent.Extras.GetString(Constants.AllelioMessageDataTags.NotificationTitle);

            var msg = new AllelioMessage() 
            { 
                MessageId = messageId,
                Body = body,
                Title = title,
                Data = new Dictionary<string, string>()
            };

            // Every non-null key is copied, including the three read above, so Data repeats them;
            // bundle keys are unique, so Add cannot hit a duplicate.
            foreach (var key in intent.Extras.KeySet())
            {
                if (key != null)
                {
                    string value = intent.Extras.GetString(key);
                    msg.Data.Add(key, value);
                }
            }

            // The message is stored before the base call hands the intent on.
            AllelioNotificationService.AddNotification(msg);
            base.OnNewIntent(intent);
        }

        protected override void OnResume()
        {
            platformUtil.AllelioLog("I", TAG, "OnResume");
            base.OnResume();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forces the light theme whatever the system night-mode setting is.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;

            platformUtil.AllelioLog("I", TAG, "OnCreate");

            // These layouts must be set before base.OnCreate, which inflates them for the Forms
            // activity.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnCreate(savedInstanceState);

            // Pixels are divided by density to give device-independent units, for example 1080 px
            // at density 3.0 gives 360; the cast truncates any fraction.
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);

            // The extras are only logged at this point; they are passed to the notification
            // service after the app has loaded.
            if (Intent.Extras == null)
            {
                platformUtil.AllelioLog("I", TAG, "Intent.Extras are null");
            }
            else
            {
                var bundle = Intent.Extras;
                foreach (var key in bundle.KeySet())
                {
                    if (key != null)
                    {
                        string value = bundle.GetString(key);
                        platformUtil.AllelioLog("I", TAG, $"1. OnCreate - Key: {key} Value: {value}");
                    }
                }
            }

            // This only checks for the availability - it doesn't do anything to actually enable play services
            IsPlayServicesAvailable();

            // We need to create a channel for Android API >= 26 otherwise no notifications come thru            
            CreateNotificationChannel();
            // The libraries are set up before LoadApplication so that App can use them when it is
            // created.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Forms.Init(this, savedInstanceState);
            FormsMaterial.Init(this, savedInstanceState);
            Skor.Controls.Droid.Controls.Init();
            Uniforms.Misc.Droid.ScreenUtils.Init();
            Uniforms.Misc.Droid.ImageUtils.Init();
            Uniforms.Misc.Droid.TextUtils.Init();

            LoadApplication(new App());

            // Subscribing before sending the current token means the message at the next step
            // reaches this handler and the token is uploaded.
            FCMTokenRefreshSubscription();
            // The token can be empty before Firebase has issued one; the console line reports only
            // whether it is present, not its value.
            var token = FirebaseInstanceId.Instance.Token;
            System.Console.WriteLine("Current FCM Token: " + (string.IsNullOrWhiteSpace(token) ? "empty" : "present"));

            // Send the device token update only if the token is not empty. In some instances the token is empty
            // and sending empty token to server fails validation.
            if (!string.IsNullOrWhiteSpace(token))
                MessagingCenter.Send(token, Constants.MessageChannel.FCMTOKENREFRESH);

            platformUtil.AllelioLog("I", TAG, "OnCreate - Before calling AddNotification with Intent data.");
            if (Intent.Extras != null)
            {
                platformUtil.AllelioLog("I", TAG, "Found Intent data");
                // Unlike OnNewIntent, the launch extras are passed as a plain dictionary rather
                // than a built AllelioMessage.
                AllelioNotificationService.AddNotification(ConvertBundleToDict(Intent.Extras));
            }
        }

        /// <summary>
        /// Copies each non-null key with GetString, so a value that is not a string becomes null;
        /// an empty bundle gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ConvertBundleToDict(Bundle bundle)
        {
            var dict = new Dictionary<string, string>();
            foreach (var key in bundle.KeySet())
            {
                if (key != null)
                {
                    dict.Add(key, bundle.GetString(key));
                }
            }

            return dict;
        }

        private string getAndroidVersion() 
        {
            string release = Android.OS.Build.VERSION.Release;
            int sdkVersion = (int)Android.OS.Build.VERSION.SdkInt;

            // For example, SDK 29 with release "10" gives "Android SDK: 29 (10)".
            return "Android SDK: " + sdkVersion + " (" + release +")";
        }

        void FCMTokenRefreshSubscription()
        {
            System.Console.WriteLine("MainActivity::FCMTokenRefreshSubscription::Subscribe for " + Constants.MessageChannel.FCMTOKENREFRESH);
            // Each token published on this channel, from OnCreate or from the messaging service's
            // OnNewToken, is sent to the device service with the current UTC time.
            MessagingCenter.Subscribe<string>(this, Constants.MessageChannel.FCMTOKENREFRESH, async (token) => 
            {
                await _DeviceService.UpdateTokenAsync(token, System.DateTime.UtcNow);                    
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results are handed to Xamarin.Essentials first so that its pending permission
            // requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // A user-resolvable error is only logged; any other failure also closes the activity.
            // Both cases return false.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    platformUtil.AllelioLog("E", TAG, $"IsPlayServicesAvailable - {GoogleApiAvailability.Instance.GetErrorString(resultCode)}");
                else
                {
                    platformUtil.AllelioLog("E", TAG, "IsPlayServicesAvailable - This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                platformUtil.AllelioLog("D", TAG, "IsPlayServicesAvailable - Google Play Services is available.");
                return true;
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Android keeps an existing channel with the same ID, so running this on every launch
            // does not duplicate it.
            var channel = new NotificationChannel(CHANNEL_ID, "Allelio Notifications", NotificationImportance.Default)
            {
                Description = "FCM Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }

    public class PlatformUtil : IPlatformUtil
    {
        public void AllelioLog(string level, string tag, string message)
        {
            // Levels are matched without regard to case, so "E" and "e" both log as errors; any
            // other letter logs as verbose, and the level must not be null.
            switch (level.ToLower())
            {
                case "d":
                    Android.Util.Log.Debug(tag, message);
                    break;
                case "i":
                    Android.Util.Log.Info(tag, message);
                    break;
                case "w":
                    Android.Util.Log.Warn(tag, message);
                    break;
                case "e":
                    Android.Util.Log.Error(tag, message);
                    break;
                default:
                    Android.Util.Log.Verbose(tag, message);
                    break;
            }
        }

        public string AppVersion()
        {
            var context = Android.App.Application.Context;
            // Reads the version name of the running app's own package from the package manager.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
