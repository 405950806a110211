/*
 * Registers with the Xamarin.Forms dependency service a provider that builds a new
 * HttpClientHandler on each call, whose certificate callback lets a CN=localhost certificate pass
 * for loopback requests.
 */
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
            handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
            {
                // A localhost-issued certificate is trusted only for a server on this machine.
                if (certificate.Issuer.Equals("CN=localhost") && message.RequestUri.IsLoopback)
                    return true;
                // Any other certificate passes only when default validation reported no errors; a
                // name mismatch or an untrusted chain returns false.
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            return handler;
        }
    }
}
