// Stand-ins for the app's platform services (the Android/iOS projects are not in the repository):
// a data folder, the push token, the media picker, video thumbnails and the upload service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using zero;

namespace FormsHost
{
    public class FileHelper : IFileHelper
    {
        public static string Folder = Path.Combine(Path.GetTempPath(), "zero-app");

        public string GetLocalFilePath(string filename)
        {
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, filename);
        }
    }

    /// <summary>Application.Properties kept across starts, as the device keeps them: a JSON file in the data folder.</summary>
    public class PropertiesStore : IDeserializer
    {
        private static string File => new FileHelper().GetLocalFilePath("properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(System.IO.File.Exists(File)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The push service is not rebuilt: its token comes from a setting.</summary>
    public class NativeData : INativeData
    {
        public static string Token = "local-push-token";

        public string GetFCMToken() => Token;
    }

    /// <summary>The gallery: the path of a file named on the text screen.</summary>
    public class MediaPicker : IMediaPicker
    {
        public Task<Stream> GetImageStreamAsync() => Task.FromResult<Stream>(null);

        public Task<string> GetImagePathAsync() => Pick("Pick a picture: answer with its path, or cancel");

        public Task<string> GetVideoPathAsync() => Pick("Pick a video: answer with its path, or cancel");

        private static async Task<string> Pick(string text)
        {
            var path = await Head.Ask(text, null);
            return path == "cancel" || !File.Exists(path) ? null : Path.GetFullPath(path);
        }
    }

    /// <summary>A blank placeholder image stands for a video's first frame.</summary>
    public class GenerateThumbnail : IGenerateThumbnail
    {
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        public ImageSource GetThumbnail(string filepath) => ImageSource.FromStream(() => new MemoryStream(BlankPng));
    }

    /// <summary>
    /// The platform's background upload service: runs CMSUploader.jobDispatcher off the UI thread,
    /// one run at a time; a Start during a run is taken up when the run ends.
    /// </summary>
    public class CMSUploaderService : ICMSUploader
    {
        public static Task Running = Task.CompletedTask;
        private static readonly Queue<int> waiting = new Queue<int>();
        private static bool busy;
        private CancellationTokenSource stop = new CancellationTokenSource();

        public void Start(int oid)
        {
            lock (waiting)
            {
                waiting.Enqueue(oid);
                if (busy)
                    return;
                busy = true;
                stop = new CancellationTokenSource();
                var token = stop.Token;
                Running = Task.Run(() => Run(token));
            }
        }

        private static async Task Run(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    int oid;
                    lock (waiting)
                    {
                        if (waiting.Count == 0 || token.IsCancellationRequested)
                        {
                            waiting.Clear();
                            busy = false;
                            return;
                        }
                        oid = waiting.Dequeue();
                    }
                    await new CMSUploader().jobDispatcher(oid);
                }
            }
            catch
            {
                lock (waiting)
                {
                    waiting.Clear();
                    busy = false;
                }
                throw;
            }
        }

        public void Stop() => stop.Cancel();
    }
}
