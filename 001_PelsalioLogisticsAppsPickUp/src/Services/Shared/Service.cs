/*
 * Base class for the HTTP services. It holds one static HttpClientWrapper that all subclasses
 * share for their requests, plus a connectivity check through Xamarin.Essentials.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Wrappers;

using System.Net;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using System.Net.Security;

using Xamarin.Essentials;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    public class Service : IService
    {
        public Service()
        {
        }

        /// <summary>
        /// Builds a handler whose callback accepts a server certificate only when no SSL policy
        /// errors are reported.
        /// </summary>
        private static HttpClientHandler GetInsecureHandler()
        {
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                {
                    return errors == SslPolicyErrors.None;
                }
            };
        }

        internal static bool HasInternet => Connectivity.NetworkAccess == NetworkAccess.Internet;

        internal static HttpClientWrapper _httpClient = new HttpClientWrapper();
    }
}
