/*
 * Shows web pages in an Android WebView that sits, with a round close button in the top-right
 * corner, inside a RelativeLayout added over the activity's content. Load either shows the layout
 * with a loading indicator or loads hidden in the background. When a page finishes, the stored
 * callback runs and, after a background load, hides the layout again. View work is posted through
 * Platform.RunOnUIThread rather than done on the calling thread. The class also acts as the view's
 * WebViewClient, sending market links to other apps, and as its key listener, which swallows Back.
 */
using System;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Net;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using Zero.Games.Engine.Components;

namespace Zero.Games.Engine.Impl
{
    public class AndroidWebView : WebViewClient, IWebView, View.IOnKeyListener
    {              
        private readonly Activity _act;
        private Action<IWebView> _action;
        private RelativeLayout _layout;
        private WebView _view;

        public AndroidWebView(Activity act)
        {
            _act = act;
            Init();
        }

        /// <summary>
        /// Uses the default display of Platform.Activity, not of the activity passed in, to size
        /// the view and layout.
        /// </summary>
        private Display Display
        {
            get { return Platform.Activity.WindowManager.DefaultDisplay; }
        }

        private void Init()
        {
            // Posted to the UI thread, so _view and _layout stay null until this work runs.
            Platform.RunOnUIThread(() =>
            {
                _view = CreateWebView(_act);
                var frame = new RelativeLayout(_act);

                var btn = CreateCircleButton(_act, 50);
                // Gives the button 50 by 50 layout params aligned to the parent's right edge.
                btn.RelativeLayout(50, 50).Rule(LayoutRules.AlignParentRight);

                frame.AddView(_view, Display.Width, Display.Height);
                frame.AddView(btn);
                frame.Visibility = ViewStates.Gone;
                btn.Click += (sender, args) => Hide();
                // The layout ends up Invisible until Load makes it visible.
                frame.Visibility = ViewStates.Invisible;

                _layout = frame;
            });
        }

        private WebView CreateWebView(Activity act)
        {
            var view = new WebView(act);
            view.Layout(0, 0, 0, 0);
            view.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            view.Settings.JavaScriptEnabled = true;
            view.Settings.CacheMode = CacheModes.NoCache;
            view.Settings.UseWideViewPort = true;
            view.SetBackgroundColor(Android.Graphics.Color.White);

            view.SetWebChromeClient(new UploadableChromeClient(_act));
            // This instance receives navigation callbacks and key events; the chrome client
            // handles file chooser requests from pages.
            view.SetWebViewClient(this);
            view.SetOnKeyListener(this);
            view.Settings.AllowFileAccess = true;
            view.Focusable = true;
            view.FocusableInTouchMode = true;
            view.Settings.UserAgentString = "Mozilla/5.0 (iPhone; CPU iPhone OS 8_0 like Mac OS X) AppleWebKit/538.34.9 (KHTML, like Gecko) Mobile/12A4265";
            return view;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Links starting with "market", in any letter case, open through an ACTION_VIEW
            // intent, and returning true stops the WebView from loading them itself.
            if (url.ToLower().StartsWith("market"))
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse(url));
                Platform.Activity.StartActivity(intent);
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }

        private Button CreateCircleButton(Context context, int size)
        {
            var button = new Button(context);
            var shape = new OvalShape();
            var strokeWidth = 5;
            // Black fill with a 5-pixel white outline drawn over it.
            var drawable = new CustomShapeDrawable(shape, Android.Graphics.Color.Black, Android.Graphics.Color.White, strokeWidth);
            button.SetBackgroundDrawable(drawable);
            button.SetWidth(size);
            button.SetHeight(size);
            button.Text = "X";
            button.SetTextColor(Android.Graphics.Color.White);
            button.SetTypeface(Typeface.Monospace, TypefaceStyle.Bold);
            button.TextScaleX = 2;
            button.SetTextSize(ComplexUnitType.Px, 20);
            button.SetPadding(0, 0, 0, 0);
            return button;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            // Ends the loading indicator begun by a foreground Load, then runs the stored
            // callback.
            Platform.LoadEnd();
            base.OnPageFinished(view, url);
            if (_action != null) _action(this);
        }        

        public string Title
        {
            get { return _view.Title; }
        }

        public string Url
        {
            get { return _view.Url; }
        }

        public string UserAgent {
            get { return _view.Settings.UserAgentString; }
        }

        public void Load(string url, Action<IWebView> action, bool loadBackground = false)
        {
            // A load while the view is showing is only logged; the new URL still replaces the
            // current page and callback.
            if (Showing)
            {
                System.Diagnostics.Debugger.Log(0, "Webview", "Webview is busy while load " + url);
            }
            // The wrapper logs any exception thrown by the caller's action, then hides the view
            // after a background load even if the action threw.
            _action = v =>
            {
                try
                {
                    if (action != null) action(v);
                }
                catch (Exception e)
                {
                    var msg = e.Message + "\n" + e.Source;
                    System.Diagnostics.Debugger.Log(0, "Webview", msg);
                }
                if (loadBackground) v.Hide();
            };
            if (!loadBackground) Platform.LoadBegin("Vui lòng chờ giây lát ...", 10000, Platform.LoadEnd);
            if (_view == null) Init();

            Platform.RunOnUIThread(() =>
            {
                // The layout is detached from any earlier parent before being added again, because
                // Android does not allow a view that already has a parent to be added elsewhere.
                if (_layout.Parent != null) (_layout.Parent as ViewGroup).RemoveView(_layout);
                var param = new RelativeLayout.LayoutParams(Display.Width, Display.Height);
                _act.Window.AddContentView(_layout, param);
                // A background load adds the layout but leaves it invisible, with Showing false.
                if (!loadBackground)
                {
                    _layout.Visibility = ViewStates.Visible;
                    Showing = true;
                    _view.RequestFocus();
                }
                _view.LoadUrl(url);

            });
        }

        public void Load(string url, bool loadBackground = false)
        {
            Load(url, null, loadBackground);
        }

        public void Hide()
        {
            // Cleared here, not in the posted work, so a Load that follows keeps its callback.
            _action = null;
            Platform.RunOnUIThread(() =>
            {
                // Stops and clears the page, hides the layout and closes the soft keyboard for the
                // view's window.
                _view.StopLoading();
                _view.ClearView();
                _layout.Visibility = ViewStates.Invisible;
                Showing = false;

                var mgr = (InputMethodManager)Platform.Activity.GetSystemService(Context.InputMethodService);
                mgr.HideSoftInputFromWindow(_view.WindowToken, 0);
            });
        }

        public bool Showing { get; private set; }

        /// <summary>
        /// Disposes the WebView first, then this client object.
        /// </summary>
        public void Dispose()
        {
            _view.Dispose();
            base.Dispose();
        }

        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // Returning true marks Back as handled, so it does nothing while the web view has
                // focus; other keys get default handling.
                return true;
            }
            return false;
        }
    }
}
