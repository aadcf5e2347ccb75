using Newtonsoft.Json;
using PelraLix.Core;
using PelraLix.Core.Services;
using PelraLix.MVVM.Model;
using PelraLix.Properties;

namespace PelraLix.Tests
{
    public class ApiTests
    {
        [Fact]
        public async Task ServerListNeedsAToken()
        {
            TestApi.Use();
            Settings.Default.Token = string.Empty;
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new HttpRequest(true).GetServers());

            await TestApi.SignIn();
            var servers = (await new HttpRequest(true).GetServers()).Data;

            Assert.Equal(new[] { "Frankfurt #1", "London #1", "New York #1" }, servers.Select(s => s.Name));
            Assert.Equal(new[] { "streaming" }, servers[0].Tags);
            Assert.Equal(51820, servers[0].WireGuard.Port);
        }

        [Fact]
        public async Task FavouritePersistsAndUnknownServerFailsWithTheApiMessage()
        {
            await TestApi.SignIn();
            var api = new HttpRequest(true);

            await api.Favorite(new ServerItemModel { ID = 2, IsFavourited = true });
            Assert.True((await api.GetServers()).Data.Single(s => s.ID == 2).IsFavourited);
            await api.Favorite(new ServerItemModel { ID = 2, IsFavourited = false });
            Assert.False((await api.GetServers()).Data.Single(s => s.ID == 2).IsFavourited);

            var error = await Assert.ThrowsAsync<Exception>(() => api.Favorite(new ServerItemModel { ID = 99, IsFavourited = true }));
            Assert.Equal(1, JsonConvert.DeserializeObject<ApiResponse<string>>(error.Message).Error);
        }

        [Fact]
        public async Task NewsHoldsOnlyActiveItems()
        {
            TestApi.Use();

            var news = (await new HttpRequest(false).GetLatestNews()).Data;

            Assert.Equal(new[] { 1, 3 }, news.Select(n => n.ID));
            Assert.All(news, n => Assert.Equal(NewsStatusEnum.Active, n.Status));
        }

        [Fact]
        public async Task UpdateCheckFindsTheNewerReleaseOrFails()
        {
            TestApi.Use();
            var service = new AppUpdateService();

            Assert.True(await service.Check());
            Assert.False(service.CheckFailed);
            Assert.Equal(Settings.Default.ApiUrl + "app/download", service.DownloadNewVersionUrl);

            // This port has no listener, so the request throws. Check catches the exception, sets
            // CheckFailed and returns false. ApiUrl stays changed for later tests, which call
            // TestApi.Use again.
            Settings.Default.ApiUrl = TestApi.FreeLoopbackUrl();
            var unreachable = new AppUpdateService();
            Assert.False(await unreachable.Check());
            Assert.True(unreachable.CheckFailed);
        }
    }
}
