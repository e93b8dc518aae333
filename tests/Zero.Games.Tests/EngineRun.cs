/*
 * Starts the example game once for a whole test collection, the way the device starts it, and
 * surrounds it with loopback endpoints. An HttpListener records each POST and answers with a PNG
 * or a small HTML page, a TCP sink reads the profiler's string-and-int records into a queue, and a
 * balancer listens on 9013. The constructor points the profiler and analytics statics at these
 * sinks before Device.Start runs, then captures the kernel and container the start left in the
 * engine's statics. Enter puts them back when another test has replaced them. Dispose closes the
 * listeners, which ends both background loops through their catch blocks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Balancer;
using EngineExample;
using Xunit;
using Zero.Core;
using Zero.Core.Kernel;
using Zero.Games.Engine;
using Zero.Games.Engine.Tracking;

namespace Zero.Games.Tests
{
    /// <summary>
    /// The example game started once on the stand-in Android, as the device starts it, with the
    /// balancer stand-in on 9013 and loopback sinks for the web, analytics and the profiler.
    /// </summary>
    public sealed class EngineRun : IDisposable
    {
        /// <summary>
        /// Started while the field initializers run, before the constructor body, with its log
        /// messages discarded.
        /// </summary>
        public readonly BalancerServer Balancer = new BalancerServer(9013, 0) { Log = _ => { } }.Start();
        public readonly HttpListener Web = new HttpListener();
        public readonly string WebUrl;
        /// <summary>
        /// Each POST the web sink receives, stored as its path, a '?' and its body; a POST to
        /// /collect with body b becomes "/collect?b". A concurrent queue is used because ServeWeb
        /// fills it on a pool thread while tests read it.
        /// </summary>
        public readonly ConcurrentQueue<string> Posted = new ConcurrentQueue<string>();
        /// <summary>
        /// Port 0 lets the system choose a free port; the chosen one is read from LocalEndpoint
        /// once Start has run.
        /// </summary>
        public readonly TcpListener ProfilerSink = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Records from every profiler connection, each a string followed by an Int32, in the order
        /// the readers enqueue them.
        /// </summary>
        public readonly ConcurrentQueue<(string, int)> ProfilerEvents = new ConcurrentQueue<(string, int)>();
        public readonly ExampleActivity Activity = new ExampleActivity();
        public readonly Device Device;
        public readonly IKernel Kernel;
        /// <summary>
        /// Kept so Enter can restore this run's container after another run or test has replaced
        /// Container.Instance.
        /// </summary>
        private readonly IContainer _container;

        /// <summary>
        /// The bytes served for any request whose path ends in ".png", so code that downloads an
        /// image gets a real PNG.
        /// </summary>
        public static readonly byte[] RedPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEUlEQVR4nGP4z8DwH4QZYAwAR8oH+WdZbrcAAAAASUVORK5CYII=");

        public EngineRun()
        {
            // Binds port 0 only to learn a free loopback port, then stops so the HttpListener can
            // take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end with '/', so the URL keeps one and paths such as
            // "collect" are appended directly.
            WebUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Web.Prefixes.Add(WebUrl);
            Web.Start();
            // Not awaited; the loop runs until Web is closed.
            Task.Run(ServeWeb);

            ProfilerSink.Start();
            Task.Run(ReadProfiler);
            Profiler.Address = "127.0.0.1";
            Profiler.Port = ((IPEndPoint)ProfilerSink.LocalEndpoint).Port;
            GoogleAnalytic.CollectUrl = WebUrl + "collect";

            // Device output goes to TextWriter.Null, so the game's printing does not fill the test
            // log.
            Device = new Device(Activity) { Output = TextWriter.Null };
            Device.Start();
            // Read right after Start, so this run keeps the kernel and container the start created
            // even if the statics are later overwritten.
            Kernel = Platform.Kernel;
            _container = Container.Instance;
            // The cast throws InvalidCastException if the current scene is not a MainScene.
            Scene = (MainScene)Kernel.Get<Zero.Games.Engine.Components.IComponentContainer>().CurrentScene;
        }

        /// <summary>The example's scene, as the first flow entered it.</summary>
        public readonly MainScene Scene;

        /// <summary>Makes this run's kernel the one the engine's statics reach.</summary>
        public EngineRun Enter()
        {
            // Both statics are set together, so engine code reaching Platform.Kernel and code
            // reaching Container.Instance see the same run.
            Platform.Kernel = Kernel;
            Container.Instance = _container;
            return this;
        }

        /// <summary>
        /// Polls every 20 ms. The condition is checked before any sleep, so one that already holds
        /// returns at once. Once the deadline passes with the condition still false, the assertion
        /// fails the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Frames until the condition holds.</summary>
        public void FramesUntil(Func<bool> condition, int max = 150)
        {
            // Checks the condition before each frame, so no frame runs if it already holds. With
            // max 150 and a condition that becomes true after the third frame, exactly three
            // frames run. The final assertion evaluates the condition once more.
            for (var i = 0; i < max && !condition(); i++)
                Device.Frame();
            Assert.True(condition(), "not reached in " + max + " frames");
        }

        private async Task ServeWeb()
        {
            while (Web.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Web.Close has run, and that ends the loop.
                try { context = await Web.GetContextAsync(); }
                catch (Exception) { return; }
                // The body is read for every request but recorded only for POSTs; disposing the
                // reader also closes the request stream.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    var body = reader.ReadToEnd();
                    if (context.Request.HttpMethod == "POST")
                        Posted.Enqueue(context.Request.Url.AbsolutePath + "?" + body);
                }
                // The reply depends only on the path's suffix: PNG bytes for ".png", otherwise a
                // tiny HTML page titled "page".
                var png = context.Request.Url.AbsolutePath.EndsWith(".png");
                var bytes = png ? RedPng : Encoding.UTF8.GetBytes("<html><title>page</title></html>");
                context.Response.ContentType = png ? "image/png" : "text/html";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it; until then the client keeps waiting.
                context.Response.Close();
            }
        }

        private void ReadProfiler()
        {
            while (true)
            {
                TcpClient client;
                // AcceptTcpClient throws once ProfilerSink.Stop has run, which ends the accept
                // loop.
                try { client = ProfilerSink.AcceptTcpClient(); }
                catch (Exception) { return; }
                // Each connection is read on its own task, so the accept loop is free for the next
                // client.
                Task.Run(() =>
                {
                    using (var reader = new BinaryReader(client.GetStream()))
                        try
                        {
                            // Reads records until the stream ends or fails. The exception from
                            // ReadString or ReadInt32 at end of stream is swallowed, then the
                            // reader is disposed.
                            while (true)
                                ProfilerEvents.Enqueue((reader.ReadString(), reader.ReadInt32()));
                        }
                        catch (Exception) { }
                });
            }
        }

        public void Dispose()
        {
            // Closing Web and stopping ProfilerSink make the pending accepts throw, so both
            // background loops return.
            Web.Close();
            ProfilerSink.Stop();
            Balancer.Dispose();
        }
    }

    /// <summary>
    /// Tests marked [Collection("engine")] share one EngineRun, created before the first of them
    /// and disposed after the last.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<EngineRun> { }
}
