/*
 * Sends GET, POST and PUT requests through one shared HttpClient with a 30-second timeout. Every
 * call goes through SendAsync, which builds the absolute address and adds the bearer header when a
 * token is stored. GetStringAsync alone throws on a non-success status; the other methods hand the
 * response to the caller to check.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Storage;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Wrappers
{
    /// <summary>
    /// Sends requests to the PickUp web API at Settings.ApiUrl, with the stored access token as
    /// bearer token. Paths may be given with or without a leading slash.
    /// </summary>
    public class HttpClientWrapper
    {
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public async Task<string> GetStringAsync(string path)
        {
            var response = await SendAsync(HttpMethod.Get, path);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public Task<HttpResponseMessage> GetAsync(string path) => SendAsync(HttpMethod.Get, path);

        public Task<HttpResponseMessage> PostAsync(string path, HttpContent content) => SendAsync(HttpMethod.Post, path, content);

        public Task<HttpResponseMessage> PutAsync(string path, HttpContent content) => SendAsync(HttpMethod.Put, path, content);

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(Settings.ApiUrl.TrimEnd('/') + "/"), path.TrimStart('/'))) { Content = content };
            var accessToken = await SecureStorage.GetAsync("AccessToken");

            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            return await _httpClient.SendAsync(request);
        }
    }
}
