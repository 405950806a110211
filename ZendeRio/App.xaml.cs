/*
 * Builds the application's root page and exposes launch configuration read from JSON files
 * embedded in the assembly. The static LaunchSettings property loads this on first access. It
 * reads the ApiUrl, ReleaseType and LogDebug keys from the environment variables of the ZendeRio
 * profile in launchSettings.json. For the prod and uat release types it then replaces ApiUrl with
 * the value from the matching embedded appSettings file. The constructor runs its setup steps,
 * including clearing debug data through the platform DeviceService, before it assigns MainPage.
 */
using System;
using System.IO;
using System.Reflection;
using ZendeRio.Models;
using ZendeRio.Services;
using ZendeRio.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App
    {
        public static int ScreenWidth = 0;
        public static int ScreenHeight = 0;
        private static LaunchSettings launchSettings;
        /// <summary>
        /// Resolved through DependencyService on every access rather than stored, so the
        /// constructor's DeleteDebug call uses whatever implementation is registered at that
        /// moment.
        /// </summary>
        DeviceService _DeviceService => DependencyService.Get<DeviceService>();

        public App()
        {
            InitializeComponent();
            CheckEnvVariables();
            _DeviceService.DeleteDebug();
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {


        }

        protected override void OnResume()
        {
        }

        public static Models.LaunchSettings LaunchSettings
		{
			get
			{
				// If the launchSettings resource is missing, LoadConfigurations returns without
				// setting the field. This getter then returns null, and every later read tries
				// loading again.
				if (launchSettings == null) {
					LoadConfigurations ();			
				}
				return launchSettings;
			}
		}

        private static void LoadConfigurations()
        {

            //Get launch settings json
            Stream launchSettingsStream = Assembly.GetAssembly(typeof(Models.LaunchSettings)).GetManifestResourceStream("ZendeRio.Properties.launchSettings.json");
            if (launchSettingsStream == null)
            {
                return;
            }

            using (StreamReader sr = new StreamReader(launchSettingsStream))
            {
                string launchSettingsJson = sr.ReadToEnd();
                // The field is set here, before the release-type check below reads it through the
                // LaunchSettings property, so that read finds it non-null and does not re-enter
                // LoadConfigurations.
                launchSettings = new Models.LaunchSettings();

                JObject jsonObj = JObject.Parse(launchSettingsJson);
                //API url if set (specified in run configuration variables)
                launchSettings.ApiUrl = (string)(jsonObj["profiles"]["ZendeRio"]["environmentVariables"])["ApiUrl"];
                launchSettings.ReleaseType = (string)(jsonObj["profiles"]["ZendeRio"]["environmentVariables"])["ReleaseType"];
                //Debug log settings (specified in run configuration variables)
                string logDebug = (string)(jsonObj["profiles"]["ZendeRio"]["environmentVariables"])["LogDebug"];
                launchSettings.LogDebug = false;
                // Only the exact lowercase string "true" turns debug logging on; values such as
                // "True" or "1" leave it false.
                if (!string.IsNullOrWhiteSpace(logDebug) && logDebug.Equals("true"))
                {
                    launchSettings.LogDebug = true;
                }
            }

            // Get app settings for the release type
            var appSettingsFilePath = string.Empty;
            // The comparison is exact and case-sensitive, so "Prod" or a null ReleaseType matches
            // neither branch and takes the early return.
            if (LaunchSettings.ReleaseType == "prod")
            {
                appSettingsFilePath = "ZendeRio.Configuration.appSettings.prod.json";
            }
            else if (LaunchSettings.ReleaseType == "uat")
            {
                appSettingsFilePath = "ZendeRio.Configuration.appSettings.uat.json";
            }
            // Other release types have no app settings and keep the launch settings' ApiUrl.
            if (string.IsNullOrEmpty(appSettingsFilePath))
            {
                return;
            }

            Stream appSettingsStream = Assembly.GetAssembly(typeof(AppSettings)).GetManifestResourceStream(appSettingsFilePath);

            using (StreamReader s = new StreamReader(appSettingsStream))
            {
                String appSettingsJson = s.ReadToEnd();
                AppSettings appSettings = JsonConvert.DeserializeObject<AppSettings>(appSettingsJson);
                // For prod and uat this overwrites the ApiUrl read from launchSettings.json.
                launchSettings.ApiUrl = appSettings.ApiUrl;
            }
        }

        private void CheckEnvVariables()
        {
        }
    }
}
