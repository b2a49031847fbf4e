/*
 * Answers version and build queries through the Forms DependencyService by reading this app's
 * PackageInfo once, when the service object is constructed.
 */
using Android.Content.PM;
using evlabex.Droid.Services;
using evlabex._Models;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(VersionAndBuild_Android))]
namespace evlabex.Droid.Services
{
    public class VersionAndBuild_Android : IAppVersionAndBuild
    {
        PackageInfo _appInfo;

        public VersionAndBuild_Android()
        {
            var context = Application.Context;
            // Flags 0 request only the basic package fields, which include the version name and
            // code.
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            // VersionCode is the integer build number, returned as decimal text, e.g. 12 gives
            // "12".
            return _appInfo.VersionCode.ToString();
        }
    }
}
