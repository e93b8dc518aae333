// Stand-in for the Xamarin.Forms platform (Android/iOS renderers are not rebuilt): the platform
// services Forms asks for, and the UI thread as a main loop that async handlers return to.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>The UI thread: posted work runs when the head pumps it; async void handlers are counted.</summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread = Thread.CurrentThread;
        private int operations;

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Work waits here for Pump on the main thread, where the base SynchronizationContext would
        /// hand it to the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { d(s); done.Set(); }, state);
                    // Off the main thread this waits for a Pump to run it; the base class runs it
                    // at once on the caller.
                    done.Wait();
                }
        }

        /// <summary>
        /// The base class does nothing here; the count keeps Pump from returning while async void
        /// handlers still run.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs posted work until the app is idle, <paramref name="stop"/> holds, or the time is up.</summary>
        public void Pump(Func<bool> stop, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            var quiet = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                if (queue.TryTake(out var work, 20))
                {
                    work.Item1(work.Item2);
                    quiet = DateTime.UtcNow;
                    continue;
                }
                if (stop())
                    return;
                if (Volatile.Read(ref operations) == 0 && DateTime.UtcNow - quiet > TimeSpan.FromMilliseconds(150))
                    return;
            }
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;

        public HeadlessPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine("(open " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        private class HeadlessTicker : Ticker
        {
            /// <summary>
            /// Empty, so no timer starts and Forms animations never get their ticks.
            /// </summary>
            protected override void EnableTimer() { }

            protected override void DisableTimer() { }
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
