/*
 * Base class for the HTTP services: each instance gets its own HttpClient and an API base address
 * from the app's launch settings.
 */
using System.Net.Http;
using Xamarin.Forms;

namespace ZendeRio.Services
{
    public class AllelioService
    {
        protected HttpClient client;
        protected bool LogDebug = false;
        protected string apiUri = string.Empty;

        public AllelioService()
        {
            // Adds a trailing slash only when it is missing, because subclasses append paths such
            // as assets/get/ directly.
            apiUri = App.LaunchSettings.ApiUrl + (App.LaunchSettings.ApiUrl.EndsWith("/") ? "" : "/");
            LogDebug = App.LaunchSettings.LogDebug;

            client = new HttpClient(DependencyService.Get<IHttpClientHandlerService>().GetInsecureHandler());
        }
    }
}
