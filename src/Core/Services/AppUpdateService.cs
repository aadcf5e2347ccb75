using System;
using System.Threading.Tasks;

namespace PelraLix.Core.Services
{
    /// <summary>
    /// Asks the API for the latest release and compares it with this assembly's version.
    /// </summary>
    public class AppUpdateService
    {
        public bool CheckFailed { get; private set; }

        public string DownloadNewVersionUrl { get; private set; }

        public async Task<bool> Check()
        {
            try
            {
                var response = await new HttpRequest(false).GetLatestVersion();
                DownloadNewVersionUrl = response.Data.Url;

                return new Version(response.Data.Version) > typeof(AppUpdateService).Assembly.GetName().Version;
            }
            catch (Exception)
            {
                CheckFailed = true;
                return false;
            }
        }
    }
}
