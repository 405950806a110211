/*
 * Contract for a service that hands out an HttpClientHandler through GetInsecureHandler.
 */
using System.Net.Http;
namespace ZendeRio
{
    public interface IHttpClientHandlerService
    {
        HttpClientHandler GetInsecureHandler();
    }
}
