// Stand-in for the PelraLix backend API, which can't be reached from here: the API that
// src/Core/HttpRequest.cs calls, served over HttpListener on loopback, from data.json beside it.
// It keeps the tokens it issued, each user's favourites and the subscriptions that tests set in memory.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PelraLix.ApiStub
{
    public class ApiStub : IDisposable
    {
        private static readonly JsonSerializerSettings CamelCase = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<int>> favourites = new Dictionary<string, HashSet<int>>();
        private readonly Dictionary<string, JObject> subscriptions = new Dictionary<string, JObject>();

        public ApiStub(string prefix)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            _ = Serve();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var (status, body) = Handle(context.Request);
                byte[] bytes;
                if (body is byte[] file)
                {
                    context.Response.ContentType = "application/zip";
                    bytes = file;
                }
                else
                {
                    context.Response.ContentType = "application/json";
                    bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, CamelCase));
                }

                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private (int, object) Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var route = $"{request.HttpMethod} {path}";
            var body = request.HasEntityBody ? JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()) : new JObject();

            switch (route)
            {
                case "POST auth/login":
                    var user = data["users"].FirstOrDefault(u => (string)u["email"] == (string)body["email"] && (string)u["password"] == (string)body["password"]);
                    if (user == null)
                        return Failure(422, "Invalid email or password.");
                    var token = Guid.NewGuid().ToString("N");
                    tokens[token] = (string)user["email"];
                    return Success(new { token });

                case "POST auth/forgot-password":
                    if (!data["users"].Any(u => (string)u["email"] == (string)body["email"]))
                        return Failure(404, "We can't find a user with that email address.");
                    return Success(new object[0], $"We have emailed your password reset link to {body["email"]}.");

                case "GET news":
                    return Success(data["news"].Where(n => (string)n["status"] == "Active"));

                case "GET location":
                    var address = request.RemoteEndPoint.Address;
                    var place = data["locations"].FirstOrDefault(l => IPAddress.Parse((string)l["query"]).Equals(address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address));
                    return place == null ? Failure(404, $"No location is known for {address}.") : Success(place);

                case "GET app/latest":
                    return Success(new { version = (string)data["latest"]["version"], url = new Uri(request.Url, "/app/download").ToString() });

                case "GET app/download":
                    return (200, Installer());

                case "POST stub/subscription":
                    subscriptions[(string)body["email"]] = body;
                    return Success(body);
            }

            if (!tokens.TryGetValue(BearerToken(request) ?? string.Empty, out var email))
                return Failure(401, "Unauthenticated.");

            var favourite = favourites.TryGetValue(email, out var set) ? set : favourites[email] = new HashSet<int>();

            if (route == "GET subscription")
            {
                return Success(subscriptions.TryGetValue(email, out var subscription)
                    ? new { name = subscription["name"], endsAt = subscription["endsAt"], trialEndsAt = subscription["trialEndsAt"] }
                    : null);
            }

            if (route == "GET servers")
                return Success(data["servers"].Select(s => ServerFor(s, favourite)));

            var parts = path.Split('/');
            if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "servers" && parts[2] == "favourite")
            {
                var server = data["servers"].FirstOrDefault(s => (string)s["id"] == parts[1]);
                if (server == null)
                    return Failure(404, "No server has that id.");

                if ((bool?)body["favourite"] == true)
                    favourite.Add((int)server["id"]);
                else
                    favourite.Remove((int)server["id"]);

                return Success(ServerFor(server, favourite));
            }

            return Failure(404, "Not found.");
        }

        private static JToken ServerFor(JToken server, HashSet<int> favourite)
        {
            var copy = (JObject)server.DeepClone();
            copy["isFavourited"] = favourite.Contains((int)server["id"]);
            return copy;
        }

        private static string BearerToken(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ") ? header.Substring("Bearer ".Length).Trim() : null;
        }

        private static byte[] Installer()
        {
            using var stream = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create))
            {
                using var writer = new StreamWriter(zip.CreateEntry("PelraLixInstaller.msi").Open());
                writer.Write("PelraLix installer stand-in");
            }
            return stream.ToArray();
        }

        private static (int, object) Success(object payload, string message = "OK")
        {
            return (200, new { error = 0, message, data = payload });
        }

        private static (int, object) Failure(int status, string message)
        {
            return (status, new { error = 1, message, data = message });
        }
    }
}
