/*
 * Chrome client that answers a page's file input by opening the system chooser for any openable
 * file type. When the activity reports the result, it passes the picked URI back to the page.
 * Pending callbacks are kept in static fields, so one pick is outstanding across all instances and
 * OnActivityResult can be called without an instance.
 */
using System;
using Android.App;
using Android.Content;
using Java.Interop;
using Uri = Android.Net.Uri;

namespace Zero.Games.Engine.Impl
{
    public class UploadableChromeClient : Android.Webkit.WebChromeClient
    {
        private Activity _activity;
        private static Android.Webkit.IValueCallback _uploadCallbackFirst;
        private static Android.Webkit.IValueCallback _uploadCallbackSecond;
        private const int RequestFilePicker = 1;

        public UploadableChromeClient(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Exported under this Java name so the WebView can call it; the two- and three-argument
        /// overloads drop their extra arguments and end here.
        /// </summary>
        [Export]
        public void openFileChooser(Android.Webkit.IValueCallback uploadMsg)
        {
            openFileInput(uploadMsg, null);
        }

        [Export]
        public void openFileChooser(Android.Webkit.IValueCallback uploadMsg, Java.Lang.String acceptType)
        {
            openFileChooser(uploadMsg);
        }

        [Export]
        public void openFileChooser(Android.Webkit.IValueCallback uploadMsg, Java.Lang.String acceptType, Java.Lang.String capture)
        {
            openFileChooser(uploadMsg, acceptType);
        }

        private void openFileInput(Android.Webkit.IValueCallback uploadCallbackFirst, Android.Webkit.IValueCallback uploadCallbackSecond)
        {
            // Any earlier pending callback is answered with null first, so the page that asked
            // before is not left waiting.
            if (_uploadCallbackFirst != null) _uploadCallbackFirst.OnReceiveValue(null);
            if (_uploadCallbackSecond != null) _uploadCallbackSecond.OnReceiveValue(null);

            _uploadCallbackSecond = uploadCallbackSecond;
            _uploadCallbackFirst = uploadCallbackFirst;

            var i = new Intent(Intent.ActionGetContent);
            i.AddCategory(Intent.CategoryOpenable);
            i.SetType("*/*");

            // Request code 1 marks the result that OnActivityResult acts on.
            _activity.StartActivityForResult(Intent.CreateChooser(i, "File Chooser"), RequestFilePicker);
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            if (requestCode == RequestFilePicker)
            {
                // A missing intent or a result other than Ok yields null, and both callbacks then
                // receive null.
                var result = intent == null || resultCode != Result.Ok ? null : intent.Data;
                if (result != null)
                {
                    if (_uploadCallbackFirst != null)
                        _uploadCallbackFirst.OnReceiveValue(result);

                    if (_uploadCallbackSecond != null)
                    {
                        Uri[] results;
                        // The second callback receives an array holding one URI parsed from the
                        // data string, or null if parsing throws.
                        try { results = new[] { Uri.Parse(intent.DataString) }; }
                        catch (Exception) { results = null; }

                        _uploadCallbackSecond.OnReceiveValue(results != null ? new Android.Runtime.JavaArray<Uri>(results) : null);
                    }
                }
                else
                {
                    if (_uploadCallbackFirst != null)
                        _uploadCallbackFirst.OnReceiveValue(null);

                    if (_uploadCallbackSecond != null)
                        _uploadCallbackSecond.OnReceiveValue(null);
                }

                // Both callbacks are dropped after being answered, so each is called only once.
                _uploadCallbackFirst = null;
                _uploadCallbackSecond = null;
            }
        }
    }
}
