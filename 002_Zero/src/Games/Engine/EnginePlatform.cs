using System;
using System.Threading;
using System.Threading.Tasks;
using Zero.Core.Kernel;
using Zero.Games.Engine.Components;

namespace Zero.Games.Engine
{
	/// <summary>
	/// The engine's view of the device: the kernel, the UI thread, the game thread's work queue and
	/// the loading overlay.
	/// </summary>
	public static partial class Platform
	{
		private static string _loading;

		private static IAppInfo _app;
		private static IWebView _webView;

		public static IKernel Kernel { get; set; }

		/// <summary>The running activity.</summary>
		public static Activity Activity { get; set; }

		/// <summary>The GL window the engine draws in.</summary>
		public static AndroidGameWindow _window;

		/// <summary>The app's package, version and device.</summary>
		public static IAppInfo App
		{
			get { return _app ?? (_app = new AppInfo()); }
			set { _app = value; }
		}

		/// <summary>The web view over the game, made on first use.</summary>
		public static IWebView WebView
		{
			get { return _webView ?? (_webView = new Impl.AndroidWebView(Activity)); }
			set { _webView = value; }
		}

		public static Thread UIThread { get; set; }

		/// <summary>The text of the loading overlay on screen, or null.</summary>
		public static string Loading
		{
			get { return _loading; }
		}

		/// <summary>Runs the action on the game thread, or at once where no engine runs.</summary>
		public static void Run(Action action)
		{
			var worker = Worker;
			if (worker != null)
				worker.Run(action);
			else
				action();
		}

		/// <summary>Runs the action after ms, on the game thread where an engine runs.</summary>
		public static void RunByWorker(Action action, int ms)
		{
			var worker = Worker;
			if (worker != null)
				worker.Run(action, ms);
			else
				Task.Delay(ms).ContinueWith(t => action());
		}

		/// <summary>Shows the loading overlay; onTimeout runs if it is still up after ms.</summary>
		public static void LoadBegin(string message, int ms, Action onTimeout)
		{
			_loading = message;
			RunByWorker(() => {
				if (_loading == message && onTimeout != null)
					onTimeout();
			}, ms);
		}

		public static void RunOnUIThread(Action action)
		{
			Activity.RunOnUiThread(action);
		}

		/// <summary>Warns when the component tree is touched from another thread than the UI thread.</summary>
		public static void CheckUIThread()
		{
			if (UIThread != null && Thread.CurrentThread != UIThread)
				System.Diagnostics.Debug.WriteLine("Component tree changed off the UI thread: " + System.Environment.StackTrace);
		}

		public static void LoadEnd()
		{
			_loading = null;
		}

		private static IWorker Worker
		{
			get
			{
				var kernel = Kernel;
				return kernel != null && kernel.MaybeResolve(new Request(null) { Contract = typeof(IWorker), Environment = kernel.Environment })
					? kernel.Get<IWorker>() : null;
			}
		}
	}
}
