/*
 * Each public method names one endpoint, and sometimes a body, and hands them to Send. Send builds
 * the request and attaches the saved token as a bearer header when the instance was made with
 * authorized set. It then posts the body as JSON and deserializes the reply into ApiResponse<T>.
 * Callers make a new instance for each call, but all instances share one HttpClient.
 */
using Newtonsoft.Json;
using PelraLix.MVVM.Model;
using PelraLix.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace PelraLix.Core
{
    /// <summary>
    /// The client of the PelraLix API at Settings.ApiUrl. A 401 throws UnauthorizedAccessException,
    /// any other failure an Exception whose message is the answer's body.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// Shared by every instance, so headers are set on each request message rather than on the
        /// client, and authorized and unauthorized calls never affect each other.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Only decides whether Send adds the token. The token itself is read from Settings at send
        /// time, so one saved after construction is still used.
        /// </summary>
        private readonly bool authorized;

        public HttpRequest(bool authorized)
        {
            this.authorized = authorized;
        }

        public Task<ApiResponse<LoginModel>> Login(string email, string password)
        {
            return Send<LoginModel>(HttpMethod.Post, "auth/login", new { email, password });
        }

        public Task<ApiResponse<List<string>>> SendResetPasswordLink(string email)
        {
            return Send<List<string>>(HttpMethod.Post, "auth/forgot-password", new { email });
        }

        public Task<ApiResponse<SubscriptionModel>> VerifySubscription()
        {
            return Send<SubscriptionModel>(HttpMethod.Get, "subscription");
        }

        public Task<ApiResponse<List<ServerItemModel>>> GetServers()
        {
            return Send<List<ServerItemModel>>(HttpMethod.Get, "servers");
        }

        public Task<ApiResponse<ServerItemModel>> Favorite(ServerItemModel server)
        {
            // Sends IsFavourited as it currently stands, so the caller sets the flag to the wanted
            // state before calling.
            return Send<ServerItemModel>(HttpMethod.Post, $"servers/{server.ID}/favourite", new { favourite = server.IsFavourited });
        }

        public Task<ApiResponse<ObservableCollection<NewsModel>>> GetLatestNews()
        {
            return Send<ObservableCollection<NewsModel>>(HttpMethod.Get, "news");
        }

        public Task<ApiResponse<LocationModel>> GetLocation()
        {
            return Send<LocationModel>(HttpMethod.Get, "location");
        }

        public Task<ApiResponse<AppVersionModel>> GetLatestVersion()
        {
            return Send<AppVersionModel>(HttpMethod.Get, "app/latest");
        }

        private async Task<ApiResponse<T>> Send<T>(HttpMethod method, string path, object body = null)
        {
            // The path resolves relative to ApiUrl, so a base ending in "/api/" keeps that
            // segment, while one ending in "/api" loses it to the path.
            using var request = new HttpRequestMessage(method, new Uri(new Uri(Settings.Default.ApiUrl), path));

            if (authorized)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Settings.Default.Token);
            }

            // GET calls pass no body, so they carry no content.
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // The body is read before the status checks so that both exceptions can carry it as
            // their message.
            using var response = await Client.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            // Checked before the general failure test, which would also match 401, so sign-in
            // problems raise their own exception type.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException(content);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(content);
            }

            // The Error field is not inspected here, so a reply with a nonzero Error is returned
            // as normal. A body that does not fit the envelope throws JsonException.
            return JsonConvert.DeserializeObject<ApiResponse<T>>(content);
        }
    }
}
