/*
 * Performs app-level actions on Android by building intents and starting them from
 * Platform.Activity. It opens this app's store page, opens Wi-Fi settings, composes an email and
 * shares text to the Facebook app. GetApp finds an installed package whose name contains a given
 * string and points an intent at it as a launcher.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Net;

namespace Zero.Games.Engine
{
    class AppActivity : IAppActivity
    {
        public void OpenAppStore()
        {
			var intent = new Intent(Intent.ActionView);
			// The store page is addressed with the market scheme and this app's package id.
			intent.SetData(Android.Net.Uri.Parse("market://details?id=" + Platform.App.AppId));
			Platform.Activity.StartActivity(intent);
        }


        public void OpenSetting(SystemSetting setting)
        {
            switch (setting)
            {
                case SystemSetting.Wifi:
                    {
                        // The activity's current intent is retargeted in place rather than a new
                        // intent being created.
                        Intent intent = Platform.Activity.Intent;
                        intent.SetClassName("com.android.settings", "com.android.settings.wifi.WifiSettings");
                        Platform.Activity.StartActivity(intent);
                        break;
                    }
                // Any other setting is only logged and nothing is opened.
                default:
                    Console.WriteLine("not supported " + setting);
                    break;
            }
        }

        public bool SendEmail(string subject, string content)
        {
			var intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, content);
			// The message/rfc822 type restricts handlers to email clients.
			intent.SetType("message/rfc822");
			Platform.Activity.StartActivity(intent);
			// Returns true once StartActivity returns; an exception from it is not caught here.
			return true;
        }

        public bool PostFacebook(string text, string link)
        {
            try
            {
                var intent = new Intent(Intent.ActionSend);
                intent.SetType("text/plain");
                intent.PutExtra(Intent.ExtraText, text);
                intent.PutExtra(Intent.ExtraText, link);
                // Limits the share to the Facebook package; if starting it throws, for example
                // because no activity handles the intent, false is returned.
                intent.SetPackage("com.facebook.katana");
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
                Platform.Activity.StartActivityForResult(intent, 1);
                return true;
            }
            catch (Exception)
            {                
                return false;
            }
        }

        private bool GetApp(Intent intent, string appName)
        {
            var pm = Platform.Activity.PackageManager;
            // The match is case-insensitive and by substring, so the first installed package whose
            // name contains appName wins.
            var pList = pm.GetInstalledApplications(PackageInfoFlags.Activities);
            var appToSearchFor = appName.ToLower();
            foreach (var item in pList)
            {
                var packageName = item.PackageName.ToLower();
                if (!packageName.Contains(appToSearchFor)) continue;
                var cn = new ComponentName(item.PackageName, item.ClassName);
                // The intent is only changed when a match is found; on false it is left untouched.
                intent.AddCategory(Intent.CategoryLauncher);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
                intent.SetComponent(cn);
                return true;
            }
            return false;
        }

    }
}
