using System.Net;
using System.Net.Sockets;
using System.Text;
using PelraLix.ApiStub;
using PelraLix.Core;
using PelraLix.Properties;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PelraLix.Tests
{
    /// <summary>
    /// The API stand-in, started once in this process on a free loopback port, and what the tests do with it.
    /// </summary>
    internal static class TestApi
    {
        public const string Email = "demo@pelralix.test";
        public const string Password = "demo1234";

        private static readonly Lazy<string> Url = new Lazy<string>(() =>
        {
            var url = FreeLoopbackUrl();
            new ApiStub.ApiStub(url).Start();
            return url;
        });

        public static void Use()
        {
            Settings.Default.ApiUrl = Url.Value;
        }

        public static async Task SignIn()
        {
            Use();
            // Signed in with a token-less request, and the issued token is stored for later
            // authenticated calls.
            Settings.Default.Token = (await new HttpRequest(false).Login(Email, Password)).Data.Token;
        }

        public static async Task SetSubscription(string name, string endsAt, string trialEndsAt)
        {
            using var client = new HttpClient();
            var body = Newtonsoft.Json.JsonConvert.SerializeObject(new { email = Email, name, endsAt, trialEndsAt });
            var response = await client.PostAsync(Url.Value + "stub/subscription", new StringContent(body, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
        }

        public static string FreeLoopbackUrl()
        {
            // Port 0 lets the system choose a free port. The listener is stopped again, so the URL
            // names a port where nothing listens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        public static async Task Until(Func<bool> condition)
        {
            // The condition is checked every 50 ms, and a true result returns at once. After 10000
            // ms, about 200 checks, the assertion fails the test.
            for (var waited = 0; !condition(); waited += 50)
            {
                Assert.True(waited < 10000, "timed out");
                await Task.Delay(50);
            }
        }
    }
}
