// Stand-in for Android.App, Android.Content (with .Res and .PM), Android.OS, Android.Util,
// Android.Net and Android.Provider: an activity with its lifecycle and UI thread, intents it
// records instead of starting, assets read from a folder, and the package and device facts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    internal class Binder : IBinder { }

    public static class Environment
    {
        /// <summary>
        /// Gives a folder under the machine's temp path, created on first use, rather than the
        /// device's shared storage.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zero-sdcard")).FullName);
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels;
        public int HeightPixels;
        public float Density = 1;
    }

    public enum ComplexUnitType { Px, Dip, Sp }

    /// <summary>The device log (logcat): kept, not printed.</summary>
    public static class Log
    {
        public static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public static int Info(string tag, string format, params object[] args) => Write("I", tag, format, args);

        public static int Warn(string tag, string format, params object[] args) => Write("W", tag, format, args);

        public static int Error(string tag, string format, params object[] args) => Write("E", tag, format, args);

        /// <summary>
        /// Lines are only queued in Lines, never printed, and 0 is returned. Android's Log writes
        /// to the device log and returns the number of bytes written.
        /// </summary>
        private static int Write(string level, string tag, string format, object[] args)
        {
            Lines.Enqueue(level + "/" + tag + ": " + (args.Length == 0 ? format : string.Format(format, args)));
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string value) => new Uri(value);

        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;

        public override string ToString() => _value;
    }
}

namespace Android.Content
{
    using Android.Content.PM;
    using Android.Content.Res;

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ResetTaskIfNeeded = 0x200000, ClearTop = 0x4000000 }

    public class ContentResolver : Java.Lang.Object { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }
        public Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ComponentName Component { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent SetClassName(string package, string className) => SetComponent(new ComponentName(package, className));

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetPackage(string package)
        {
            Package = package;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string> { Action };
            if (Data != null) parts.Add("data=" + Data);
            if (Type != null) parts.Add("type=" + Type);
            if (Package != null) parts.Add("package=" + Package);
            if (Component != null) parts.Add("component=" + Component.PackageName + "/" + Component.ClassName);
            parts.AddRange(Categories.Select(c => "category=" + c));
            parts.AddRange(Extras.Select(e => e.Key + "=" + e.Value));
            return string.Join(" ", parts.Where(p => p != null));
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>The application's context: its assets folder, package, system services and intents.</summary>
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        /// <summary>Where the package's assets lie; by default the Assets folder beside the program.</summary>
        public static string AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");

        private readonly Dictionary<string, object> _services = new Dictionary<string, object>();

        public Context()
        {
            _services[InputMethodService] = new Views.InputMethods.InputMethodManager();
            _services[WindowService] = new Views.WindowManager();
        }

        /// <summary>Every intent the app asked the system to start, in order.</summary>
        public static readonly ConcurrentQueue<Intent> StartedIntents = new ConcurrentQueue<Intent>();

        public AssetManager Assets => new AssetManager(AssetsFolder);

        public virtual string PackageName => "com.zero." + (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        public PackageManager PackageManager => new PackageManager(this);

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Only the input-method and window services exist here, and any other name gives null,
        /// unlike Android.
        /// </summary>
        public object GetSystemService(string name) => _services.TryGetValue(name, out var service) ? service : null;

        /// <summary>
        /// Intents are only queued in StartedIntents; unlike Android, no activity is started.
        /// </summary>
        public virtual void StartActivity(Intent intent) => StartedIntents.Enqueue(intent);
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }

    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Always 0, and Length is the whole file's size. On Android an asset's descriptor can
        /// point into the package at an offset of its own.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; }
    }

    /// <summary>The package's assets: files under a folder, named by relative path.</summary>
    public class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        internal AssetManager(string root)
        {
            _root = root;
        }

        private string Full(string path) => Path.Combine(_root, path.Replace('\\', '/').TrimStart('/'));

        public Stream Open(string path)
        {
            var full = Full(path);
            if (!File.Exists(full))
                throw new Java.IO.FileNotFoundException(path);
            return File.OpenRead(full);
        }

        public AssetFileDescriptor OpenFd(string path)
        {
            var full = Full(path);
            if (!File.Exists(full))
                throw new Java.IO.FileNotFoundException(path);
            return new AssetFileDescriptor(full);
        }

        /// <summary>The names of the files and folders directly under path.</summary>
        public string[] List(string path)
        {
            var full = Full(path);
            if (!Directory.Exists(full))
                return new string[0];
            return Directory.GetFileSystemEntries(full).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}

namespace Android.Content.PM
{
    using System.Reflection;

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
        public string VersionName;
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string ClassName;
        public string PackageName;
    }

    /// <summary>The packages on the device: this app's own, and those named by InstalledPackages.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Other apps installed on the stand-in device, by package name.</summary>
        public static readonly List<string> InstalledPackages = new List<string>();

        private readonly Context _context;

        internal PackageManager(Context context)
        {
            _context = context;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != _context.PackageName && !InstalledPackages.Contains(packageName))
                throw new NameNotFoundException(packageName);
            // For every package found, the version comes from the running program's assembly and
            // flags are ignored. Android reports each package's own version.
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(1, 0);
            return new PackageInfo { VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build), VersionName = version.ToString(3) };
        }

        public IList<ApplicationInfo> GetInstalledApplications(PackageInfoFlags flags) =>
            new[] { _context.PackageName }.Concat(InstalledPackages)
                .Select(p => new ApplicationInfo { PackageName = p, ClassName = p + ".MainActivity" }).ToList();

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device id: 16 hex digits, stable for this machine.</summary>
            public static string GetString(Content.ContentResolver resolver, string name)
            {
                // Only android_id is answered, and it is derived from the machine name; every
                // other setting gives null, where Android returns the stored value.
                if (name != AndroidId)
                    return null;
                var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName));
                return System.Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;

    public enum Result { Canceled = 0, Ok = -1 }

    /// <summary>
    /// An activity: the device calls its lifecycle methods; work posted with RunOnUiThread runs
    /// when the device pumps the UI thread.
    /// </summary>
    public class Activity : Context
    {
        private readonly ConcurrentQueue<Action> _uiQueue = new ConcurrentQueue<Action>();

        public Window Window { get; } = new Window();

        public Content.Res.Resources Resources { get; } = new Content.Res.Resources();

        public Intent Intent { get; set; } = new Intent(Intent.ActionView);

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

        public View ContentView { get; private set; }

        public List<View> ContentViews { get; } = new List<View>();

        public bool IsFinishing { get; private set; }

        public List<(Intent Intent, int RequestCode)> StartedForResult { get; } = new List<(Intent, int)>();

        public bool RequestWindowFeature(WindowFeatures feature) => Window.Features.Add(feature);

        public void SetContentView(View view)
        {
            ContentView = view;
            ContentViews.Clear();
            ContentViews.Add(view);
        }

        public void AddContentView(View view, ViewGroup.LayoutParams parameters)
        {
            view.LayoutParameters = view.LayoutParameters ?? parameters;
            ContentViews.Add(view);
        }

        /// <summary>
        /// Work is always queued until PumpUiThread runs it, even when posted from the UI thread.
        /// Android's RunOnUiThread runs it at once in that case.
        /// </summary>
        public void RunOnUiThread(Action action) => _uiQueue.Enqueue(action);

        /// <summary>Runs what was posted to the UI thread.</summary>
        public void PumpUiThread()
        {
            while (_uiQueue.TryDequeue(out var action))
                action();
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartedForResult.Add((intent, requestCode));
            StartActivity(intent);
        }

        /// <summary>
        /// Only sets IsFinishing; unlike Android, no pause, stop or destroy follows.
        /// </summary>
        public virtual void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>The device's calls into the lifecycle.</summary>
        public void PerformCreate(Bundle state) => OnCreate(state);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string path) : base(path) { }
    }
}
