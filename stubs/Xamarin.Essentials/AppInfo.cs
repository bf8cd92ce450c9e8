// Stand-in for Xamarin.Essentials.AppInfo: the version of the running program (its entry assembly)
// takes the place of the installed app's version.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version.ToString();
    }
}
