/*
 * Latest release from the API. AppUpdateService parses Version and keeps Url.
 */
namespace PelraLix.MVVM.Model
{
    public class AppVersionModel
    {
        public string Version { get; set; }
        public string Url { get; set; }
    }
}
