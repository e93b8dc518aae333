// Stand-in for Android.Webkit and Android.Media: a web view that records what it loads (no
// renderer), and a media player that records what it plays (no sound device), with the player
// states a device enforces.
using System;
using System.Collections.Concurrent;
using Android.Content;

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, NoCache = 2 }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public enum RenderPriority { Normal, High, Low }

        public bool AllowFileAccess { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool UseWideViewPort { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android)";

        public void SetRenderPriority(RenderPriority priority) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient : Java.Lang.Object { }

    /// <summary>A web page: loading records the address and finishes on the UI thread; nothing is rendered.</summary>
    public class WebView : Views.ViewGroup
    {
        /// <summary>Every address a web view was asked to load, in order.</summary>
        public static readonly ConcurrentQueue<string> Loaded = new ConcurrentQueue<string>();

        private WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public WebChromeClient ChromeClient { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;

        public void LoadUrl(string url)
        {
            Url = url;
            Title = url;
            Loaded.Enqueue(url);
            (Context as App.Activity)?.RunOnUiThread(() => _client.OnPageFinished(this, url));
        }

        /// <summary>The page navigates to a link, as a tap on it would.</summary>
        public void Navigate(string url)
        {
            if (!_client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        public void StopLoading() { }

        public void ClearView() => Title = null;
    }
}

namespace Android.Media
{
    /// <summary>
    /// A player on the stand-in device: states as a device keeps them (a released player throws),
    /// each start recorded, completion after the sound's length as the device's clock advances.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private enum State { Idle, Initialized, Prepared, Started, Stopped, Completed, Released }

        /// <summary>What every player did, in order ("start name", "stop name", ...).</summary>
        public static readonly ConcurrentQueue<string> Played = new ConcurrentQueue<string>();

        private static readonly ConcurrentDictionary<MediaPlayer, byte> playing = new ConcurrentDictionary<MediaPlayer, byte>();

        private State _state;
        private string _source;
        private double _left;
        private double _length;

        public event EventHandler Completion;
        public event EventHandler Prepared;

        public bool Looping { get; set; }

        public float Volume { get; private set; } = 1;

        public bool IsPlaying
        {
            get
            {
                Check();
                return _state == State.Started;
            }
        }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            Check();
            if (_state != State.Idle)
                throw new Java.Lang.IllegalStateException("setDataSource in state " + _state);
            _source = fd.Path;
            // A WAV's length follows from its byte rate; anything else counts as one second.
            _length = 1000;
            try
            {
                using (var file = System.IO.File.OpenRead(fd.Path))
                {
                    var header = new byte[44];
                    if (file.Read(header, 0, 44) == 44 && System.Text.Encoding.ASCII.GetString(header, 0, 4) == "RIFF")
                        _length = Math.Max(1, (file.Length - 44) * 1000.0 / Math.Max(1, BitConverter.ToInt32(header, 28)));
                }
            }
            catch (System.IO.IOException) { }
            _state = State.Initialized;
        }

        public void Prepare()
        {
            Check();
            _state = State.Prepared;
        }

        public void PrepareAsync()
        {
            Prepare();
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        public void Start()
        {
            Check();
            if (_state == State.Idle || _state == State.Initialized || _state == State.Stopped)
                throw new Java.Lang.IllegalStateException("start in state " + _state);
            _state = State.Started;
            _left = _length;
            playing[this] = 0;
            Played.Enqueue("start " + System.IO.Path.GetFileName(_source));
        }

        public void Stop()
        {
            Check();
            if (_state == State.Started)
                Played.Enqueue("stop " + System.IO.Path.GetFileName(_source));
            _state = State.Stopped;
            playing.TryRemove(this, out _);
        }

        public void Reset()
        {
            Check();
            _state = State.Idle;
            playing.TryRemove(this, out _);
        }

        public void Release()
        {
            _state = State.Released;
            playing.TryRemove(this, out _);
        }

        public void SetVolume(float left, float right)
        {
            Check();
            Volume = left;
        }

        private void Check()
        {
            if (_state == State.Released)
                throw new Java.Lang.IllegalStateException("player was released");
        }

        /// <summary>The device's clock: players reaching the end loop or complete.</summary>
        public static void Advance(double ms)
        {
            foreach (var player in playing.Keys)
            {
                player._left -= ms;
                if (player._left > 0)
                    continue;
                if (player.Looping)
                {
                    player._left += player._length;
                    continue;
                }
                player._state = State.Completed;
                playing.TryRemove(player, out _);
                Played.Enqueue("complete " + System.IO.Path.GetFileName(player._source));
                player.Completion?.Invoke(player, EventArgs.Empty);
            }
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
