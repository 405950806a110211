using ZendeRio.Droid;

using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

[assembly: Xamarin.Forms.Dependency(typeof(HttpClientHandlerService))]
namespace ZendeRio.Droid
{
    internal class HttpClientHandlerService : IHttpClientHandlerService
    {
        public HttpClientHandler GetInsecureHandler()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage arg1, X509Certificate2 arg2, X509Chain arg3, System.Net.Security.SslPolicyErrors arg4) =>
            {
                // A localhost-issued certificate is trusted only for a server on this machine.
                if (arg2.Issuer.Equals("CN=localhost") && arg1.RequestUri.IsLoopback)
                    return true;
                return arg4 == SslPolicyErrors.None;
            };
            return handler;
        }
    }
}
