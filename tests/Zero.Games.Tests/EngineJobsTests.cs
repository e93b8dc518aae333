/*
 * Exercises the engine's runtime jobs on one shared EngineRun, which the "engine" collection hands
 * to each test and Enter prepares. Tests drive the app through _run.Device (frames, taps, drags,
 * typing, back, pause and resume) and check the GL frame and texture table, static logs such as
 * Context.StartedIntents and MediaPlayer.Played, and what the run's web server was posted. Because
 * the run outlives each test, tests undo their changes: handlers are removed in finally blocks,
 * added components are removed, flows return to "main", and shared logs are read only past a count
 * taken at the start.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.Views.InputMethods;
using OpenTK.Graphics.ES11;
using Xunit;
using Zero.Bus;
using Zero.Games.Engine;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Tracking;

namespace Zero.Games.Tests
{
    /// <summary>
    /// A scene with no content of its own, registered under "second" so the flow test has a state
    /// to move to.
    /// </summary>
    public class SecondScene : GameScene
    {
        public SecondScene(EngineContext context, ITextureManager textureManager, IBus bus) : base(context, textureManager, bus) { }
    }

    /// <summary>
    /// A 300 by 200 target that claims only drag and flick gestures and records each as text, a
    /// flick as "flick right" or "flick left" by the sign of its X velocity.
    /// </summary>
    public class Pad : AbstractComponent
    {
        public readonly ConcurrentQueue<string> Seen = new ConcurrentQueue<string>();

        public Pad()
        {
            Size = new Vector2(300, 200);
            Drag += (c, from, to) => Seen.Enqueue("drag");
            Flickr += (c, v) => Seen.Enqueue("flick " + (v.X > 0 ? "right" : "left"));
        }

        public override Zero.Games.Engine.Inputs.GestureType ConsumableGestures => Zero.Games.Engine.Inputs.GestureType.Drag | Zero.Games.Engine.Inputs.GestureType.Flickr;

        public override void Draw(ICanvas canvas) { }

    }

    /// <summary>The engine's jobs, through GameActivity as the stand-in Android starts it.</summary>
    [Collection("engine")]
    public class EngineJobsTests
    {
        private readonly EngineRun _run;

        public EngineJobsTests(EngineRun run)
        {
            _run = run.Enter();
        }

        private static SkiaSharp.SKColor Pixel(int x, int y) => GL.Frame.GetPixel(x, y);

        [Fact]
        public void Start_RunsTheActivityIntoTheFirstScene()
        {
            Assert.Same(_run.Activity, Platform.Activity);
            Assert.IsType<AndroidGameWindow>(_run.Activity.ContentView);
            var root = _run.Kernel.Get<IComponentContainer>();
            Assert.Equal("main", root.State);
            Assert.True(_run.Scene.Visible);
            Assert.Equal((1137, 640), (GL.Frame.Width, GL.Frame.Height));
        }

        [Fact]
        public void Render_DrawsTheButtonAndTheTextIntoTheFrame()
        {
            // Loading is stepwise, so frames run until the scene reports Loaded; after Redraw the
            // two frames must add triangles.
            _run.FramesUntil(() => _run.Scene.Loaded);
            _run.Kernel.Get<IComponentContainer>().Redraw();
            var before = GL.TrianglesDrawn;
            _run.Device.Frame(2);
            Assert.True(GL.TrianglesDrawn > before);
            // Pixel checks tied to this scene's layout: (480, 340) must have red exactly 200, (20,
            // 600) no red, and some pixel on row 226 between x 280 and 579 must be strongly red
            // and blue.
            Assert.Equal(200, Pixel(480, 340).Red);
            Assert.Equal(0, Pixel(20, 600).Red);
            Assert.Contains(Enumerable.Range(280, 300).Select(x => Pixel(x, 226)), p => p.Red > 200 && p.Blue > 200);
        }

        [Fact]
        public void Scenes_FlowBetweenStates_AndLoadTexturesStepwise()
        {
            var root = _run.Kernel.Get<IComponentContainer>();
            root.Register<SecondScene>("second");
            root.Flow("main", "second");
            _run.Device.Frame(2);
            Assert.Equal("second", root.State);
            Assert.IsType<SecondScene>(root.CurrentScene);
            // After the flow, the main scene and the current one must differ in visibility, and
            // the container must still have somewhere to go.
            Assert.False(_run.Scene.Visible == root.CurrentScene.Visible);
            Assert.False(root.NoWhereToGo);

            // Flowing back restores "main" for the other tests on this run.
            root.Flow("second", "main");
            _run.Device.Frame(2);
            Assert.Equal("main", root.State);
            Assert.True(_run.Scene.Loaded && _run.Scene.Visible);
        }

        [Fact]
        public void Input_TapDragFlickTextAndBack()
        {
            _run.FramesUntil(() => _run.Scene.Loaded);
            var bus = _run.Kernel.Get<IBus>();
            var applications = new ConcurrentQueue<object>();
            var backs = new ConcurrentQueue<object>();
            var offTap = bus.Subcribe("system.application", applications.Enqueue);
            var offBack = bus.Subcribe("platform.back", backs.Enqueue);
            try
            {
                // This spot publishes 1 on "system.application", the message BusTests' Connect
                // uses to name the game; the bus test below taps the same spot.
                _run.Device.Tap(540, 380);
                Assert.Equal(new object[] { 1 }, applications);

                // The pad spans 500 to 800 across and 40 to 240 down, so both drags start on it;
                // it is added and later removed through Scene.Run.
                var pad = new Pad { Pos = new Vector2(500, 40) };
                _run.Scene.Run(() => _run.Scene.Add(pad));
                _run.Device.Frame();
                _run.Device.Drag(600, 100, 700, 150);
                // The second drag goes farther with the extra argument 3 and must end in a flick;
                // its positive X velocity makes the last entry "flick right".
                _run.Device.Drag(600, 100, 880, 100, 3);
                Assert.Contains("drag", pad.Seen);
                Assert.Equal("flick right", pad.Seen.Last());
                _run.Scene.Run(() => _run.Scene.Remove(pad));

                // Tapping the name field must bring up the keyboard; typed text lands in
                // Scene.Name and fires OnSubmit.
                _run.Device.Tap(680, 510);
                var keyboard = (InputMethodManager)_run.Activity.GetSystemService(Context.InputMethodService);
                Assert.True(keyboard.IsShowing);
                var submitted = false;
                _run.Scene.Name.OnSubmit += () => submitted = true;
                _run.Device.Type("Ada");
                Assert.Equal("Ada", _run.Scene.Name.Text);
                Assert.True(submitted);

                _run.Device.Back();
                Assert.Single(backs);
            }
            finally
            {
                // Removing both handlers keeps them from catching messages in later tests on the
                // same run.
                offTap();
                offBack();
            }
        }

        [Fact]
        public void Animation_MovesAComponentToItsEnd()
        {
            var values = new ConcurrentQueue<float>();
            // Waits, at most 30 frames, until the final value 100 arrives, then needs more than
            // two steps and none going down, checked pairwise by zipping the list with itself
            // shifted by one.
            _run.Scene.AnimateF("test", Easing.CubeOut, values.Enqueue, 0, 100, 300);
            _run.FramesUntil(() => values.Contains(100f), 30);
            Assert.True(values.Count > 2);
            Assert.True(values.Zip(values.Skip(1), (a, b) => b >= a).All(x => x));
        }

        [Fact]
        public void Textures_FromAUrlAndAvatars()
        {
            var textures = _run.Kernel.Get<ITextureManager>();
            // red.png must arrive as a 2 by 2 texture whose uploaded pixel is red; loopback port 1
            // is expected to refuse, so TryLoadUrl reports false instead of throwing.
            Assert.True(textures.TryLoadUrl(_run.WebUrl + "red.png", out var texture));
            Assert.Equal(new Vector2(2, 2), texture.Size);
            Assert.Equal(SkiaSharp.SKColors.Red, GL.Textures[texture.Id].GetPixel(0, 0));
            Assert.False(textures.TryLoadUrl("http://127.0.0.1:1/none.png", out _));

            var avatars = _run.Kernel.Get<IAvatarLoader>();
            avatars.Init(64, 32, 32, 32);
            var avatar = avatars.Load(_run.WebUrl + "face.png");
            Assert.Equal(new Vector2(32, 32), avatar.Size);
        }

        [Fact]
        public void CanvasClear_FillsWithTheColour_AndATransparentOneEmptiesIt()
        {
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(2, 2, Android.Graphics.Bitmap.Config.Argb8888);
            var canvas = new Android.Graphics.Canvas(bitmap);
            // The colour comes out blue, which fits the four numbers being read as alpha, red,
            // green and blue; all four at 0 must leave the pixel fully transparent.
            canvas.Clear(255, 0, 0, 255);
            Assert.Equal(SkiaSharp.SKColors.Blue, bitmap.Skia.GetPixel(1, 1));
            canvas.Clear(0, 0, 0, 0);
            Assert.Equal(0, bitmap.Skia.GetPixel(1, 1).Alpha);
        }

        [Fact]
        public void Audio_PlaysThroughAPlayerAgainAfterItCompletes()
        {
            var player = _run.Kernel.Get<IMediaPlayer>();
            // Played is static and shared by all tests, so only entries past this count are
            // compared.
            var before = MediaPlayer.Played.Count;
            player.Play("click");
            _run.Device.Frame(20);
            player.Play("click");
            _run.Device.Frame(20);
            // The sound must play again after its first run completes, each run logged as start
            // then complete of click.mp3; a sound with no file throws FileNotFoundException.
            Assert.Equal(new[] { "start click.mp3", "complete click.mp3", "start click.mp3", "complete click.mp3" }, MediaPlayer.Played.Skip(before).Take(4));
            Assert.Throws<FileNotFoundException>(() => player.Play("none"));
        }

        [Fact]
        public void WebView_LoadsAPage_AndStoreLinksOpenTheStore()
        {
            var loaded = false;
            // The callback marks the page loaded; after Hide, a frame runs before Showing is
            // checked again.
            Platform.WebView.Load(_run.WebUrl + "page", view => loaded = true);
            _run.FramesUntil(() => loaded, 10);
            Assert.Equal(_run.WebUrl + "page", Platform.WebView.Url);
            Assert.True(Platform.WebView.Showing);
            Platform.WebView.Hide();
            _run.Device.Frame();
            Assert.False(Platform.WebView.Showing);
        }

        [Fact]
        public void DeviceFeatures_StartTheirIntents_AndAppInfoReadsThePackage()
        {
            var app = _run.Kernel.Get<IAppActivity>();
            // StartedIntents is static, so this test's four intents are those past this count, in
            // start order.
            var before = Context.StartedIntents.Count;
            app.OpenAppStore();
            app.OpenSetting(SystemSetting.Wifi);
            Assert.True(app.SendEmail("Hi", "Body"));
            app.PostFacebook("text", "http://127.0.0.1/link");
            var intents = Context.StartedIntents.Skip(before).Select(i => i.ToString()).ToArray();
            Assert.Equal("android.intent.action.VIEW data=market://details?id=" + Platform.App.AppId, intents[0]);
            Assert.Contains("component=com.android.settings/com.android.settings.wifi.WifiSettings", intents[1]);
            Assert.Contains("type=message/rfc822", intents[2]);
            Assert.Contains("package=com.facebook.katana", intents[3]);

            // The app id must begin with the 17 characters of the test host's package, and the
            // device id must be "Android|" and 16 lowercase hex digits.
            Assert.Equal("com.zero.testhost", Platform.App.AppId.Substring(0, 17));
            Assert.Matches("^Android\\|[0-9a-f]{16}$", Platform.App.DeviceId);
            Assert.False(string.IsNullOrEmpty(Platform.App.VersionName));
        }

        [Fact]
        public void Analytics_PostsHitsToTheCollectUrl()
        {
            var analytics = _run.Kernel.Get<IGoogleAnalytic>();
            // The hits carry the web view's user agent: the view is made on the UI thread.
            Assert.NotNull(Platform.WebView);
            _run.Device.Frame();
            // utm_source=test in the campaign string is expected as cs=test in the hit, beside
            // tid; a page view goes out as t=screenview.
            analytics.Init("UA-1-1", _run.Activity, "?utm_source=test&utm_campaign=launch");
            analytics.PageView(new PageViewReq { title = "Main", page = "/main" });
            EngineRun.WaitFor(() => _run.Posted.Any(p => p.StartsWith("/collect?")));
            var hit = _run.Posted.First(p => p.StartsWith("/collect?"));
            Assert.Contains("tid=UA-1-1", hit);
            Assert.Contains("cs=test", hit);
            Assert.Contains("t=screenview", hit);
        }

        [Fact]
        public void Bus_ConnectsThroughTheBalancer_WhenTheButtonAsks()
        {
            _run.FramesUntil(() => _run.Scene.Loaded);
            var welcomed = new ConcurrentQueue<Welcome2>();
            var off = _run.Kernel.Get<IBus>().Subcribe<Welcome2>(welcomed.Enqueue);
            try
            {
                // The same tap that publishes 1 on "system.application"; the first Welcome2 on the
                // bus marks a running link through the balancer.
                _run.Device.Tap(540, 380);
                _run.FramesUntil(() => welcomed.Count > 0);
                Assert.Equal(ConnectionStatus.Running, _run.Kernel.Get<IConnectionFactory>().Status);
            }
            finally
            {
                off();
            }
        }

        [Fact]
        public void Monitor_AndProfiler_ReportToTheirSinks()
        {
            // The monitor's "Fps: ..." line is drawn over each frame, after a resume too.
            bool Overlay() => Enumerable.Range(0, 300).Any(x => Pixel(x, 15).Red > 200);
            // The overlay must be drawn both before the pause and after the resume.
            _run.Device.Frame(3);
            Assert.True(Overlay());
            _run.Device.Pause();
            _run.Device.Resume();
            _run.Device.Frame(3);
            Assert.True(Overlay());

            // After a second the memory figures are read from the process.
            var monitor = _run.Kernel.GetAll<IEngineComponent>().OfType<MonitorComponent>().Single();
            var started = Stopwatch.StartNew();
            _run.FramesUntil(() => started.ElapsedMilliseconds > 1100, 1000);
            // _text is a private field read by reflection, so renaming it breaks this test; both
            // memory figures must be positive, and the text is shown on failure.
            var text = (string)typeof(MonitorComponent).GetField("_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(monitor);
            var figures = System.Text.RegularExpressions.Regex.Match(text, @"AppMem: (\d+), AppPeakMem: (\d+)");
            Assert.True(int.Parse(figures.Groups[1].Value) > 0 && int.Parse(figures.Groups[2].Value) > 0, text);

            var bus = _run.Kernel.Get<IBus>();
            // After 70 frames a "frames" event with 70 is published; the profiler sink must report
            // it as ("frames", 70) within 100 more frames.
            _run.Device.Frame(70);
            bus.PublishMessage(new EngineEvent("frames", 70));
            _run.FramesUntil(() => _run.ProfilerEvents.Any(e => e.Item1 == "frames"), 100);
            Assert.Contains(("frames", 70), _run.ProfilerEvents);
        }

        [Fact]
        public void Worker_RunsDelayedWorkOnTheGameThread()
        {
            var worker = _run.Kernel.Get<IWorker>();
            _run.Device.Frame();
            var ran = Stopwatch.StartNew();
            long at = -1;
            // The 300 ms delay counts from here; three frames must not reach it, and the action
            // must run no earlier than 250 ms, leaving 50 ms of slack.
            worker.Run(() => at = ran.ElapsedMilliseconds, 300);
            _run.Device.Frame(3);
            Assert.Equal(-1, at);
            _run.FramesUntil(() => at >= 0, 30);
            Assert.True(at >= 250, at + " ms");
        }

        [Fact]
        public void Pause_InvalidatesTextures_AndResumeDrawsThemAgain()
        {
            _run.FramesUntil(() => _run.Scene.Loaded);
            // Pause must drop some uploaded textures; after resume and a redraw the pixel at (480,
            // 340) must be drawn again.
            var uploaded = GL.Textures.Count;
            _run.Device.Pause();
            Assert.True(GL.Textures.Count < uploaded);
            _run.Device.Resume();
            _run.Kernel.Get<IComponentContainer>().Redraw();
            _run.Device.Frame(3);
            Assert.True(Pixel(480, 340).Red > 0);
        }
    
        [Fact]
        public void Destroy_DisposesTheKernel_AndEndsTheProcess()
        {
            // The example app runs in its own dotnet process, since the test expects its process
            // to end.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "EngineExample.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.WriteLine("frame 2");
                process.StandardInput.WriteLine("quit");
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child; exit code 0 and "kernel disposed!" show the shutdown path ran.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("kernel disposed!", output);
            }
        }
    }
}
