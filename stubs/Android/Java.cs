// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Interop) and
// Android.Runtime: plain .NET objects with the members the engine calls.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>A Java array holding the items, as passed to Java callbacks.</summary>
    public class JavaArray<T> : Java.Lang.Object
    {
        public JavaArray(System.Collections.Generic.IList<T> items)
        {
            Items = items;
        }

        public System.Collections.Generic.IList<T> Items { get; }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence
    {
        int Length();
    }

    public class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        public int Length() => _value.Length;

        public override string ToString() => _value;
    }

    /// <summary>The process: Exit ends the stand-in device's run loop rather than the host process.</summary>
    public class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();

        public static int? ExitCode { get; private set; }

        public static event Action<int> Exited;

        public static Runtime GetRuntime() => runtime;

        public static void RunFinalizersOnExit(bool value) { }

        public void Exit(int code)
        {
            ExitCode = code;
            Exited?.Invoke(code);
        }
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }

        public ExportAttribute(string name) { }
    }
}
