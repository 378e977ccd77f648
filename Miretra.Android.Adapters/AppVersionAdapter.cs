/*
 * Reads the installed app's version name from the package manager on every access.
 */
using Android.App;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    public class AppVersionAdapter : IAppVersionAdapter
    {
        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
    }
}
