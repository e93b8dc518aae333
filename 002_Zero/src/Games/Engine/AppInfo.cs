/*
 * Reads the identity and version of the running app and the device from Android's package manager
 * and secure settings, through Platform.Activity. Every property queries the system on each
 * access, and nothing is cached.
 */
using Android.App;
using Android.Provider;


namespace Zero.Games.Engine
{
    class AppInfo : IAppInfo
    {
        private Activity Activity
        {
            get { return Platform.Activity; }
        }

        public string AppId
        {
            get { return Activity.PackageName; }
        }

        public int VersionNumber
        {
            get
            {
                // Package info is fetched again on every read, with no extra flags.
                var pInfo = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
                return pInfo.VersionCode;
            }
        }

        public string VersionName
        {
            get
            {
                var pInfo = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
                return pInfo.VersionName;
            }
        }

        public string DeviceId
        {
            get
            {
                // The ANDROID_ID secure setting is returned behind an "Android|" prefix.
                return "Android|" + Settings.Secure.GetString(Activity.ContentResolver,
                                                               Settings.Secure.AndroidId);
            }
        }
    }
}
