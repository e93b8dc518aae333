/*
 * Android activity that hosts the game. It goes full screen, builds the kernel, creates the game
 * window, starts its engine, and maps Android lifecycle calls onto the window and the bus. Setup
 * runs inside SplashScene, which a subclass can override to show something first; until setup
 * runs, _window and _bus are null, which is why the lifecycle methods check them. The _paused flag
 * ties OnPause to the next OnResume, so the window's OnResume step runs only after a real pause.
 */
using System;
using System.Net;
using System.Threading;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using Zero.Bus;
using Zero.Core.IO;
using Zero.Core.Kernel;
using Zero.Games.Engine.Inputs;
using System.Diagnostics;

namespace Zero.Games.Engine
{
    public class GameActivity<T> : Activity where T : Components.Application
    {
        private AndroidGameWindow _window;
        private IBus _bus;
        private IKernel _kernel;
        private bool _paused = false;

        /// <summary>
        /// The bus connects to this host on port 9013; subclasses override it to point elsewhere.
        /// </summary>
        protected virtual string BalancerAddress { get { return "192.168.100.155"; } }

        int _fps = 24;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            SplashScene(() => {
                Platform.Activity = this;
                // Records the thread that runs the setup action, which is the UI thread when the
                // default SplashScene calls it straight away.
                Platform.UIThread = Thread.CurrentThread;

                // The engine module gets a 960 by 640 design resolution and the real screen size
                // in pixels; T is bound as the singleton Application.
                _kernel = new DefaultKernel().Configure(
                    new IOModule(),
                    new GameEngineModule(960, 640, _fps, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels, 3145728),
                    new AndroidModule(),
                    new BusModule(new IPEndPoint(IPAddress.Parse(BalancerAddress), 9013))
                    )
                .Configure(new InlineModule(b => b.Bind<Components.Application, T>().InSingletonScope()));
                
                _window = _kernel.New<AndroidGameWindow>(this);
                _bus = _kernel.Get<IBus>();
                _bus.Subcribe("platform.quit", OnQuit);
                
                // Platform.Kernel has to be set before any code resolves services through it, as
                // the audio workers do on first use; it is assigned here, ahead of RunEngine.
                Platform.Kernel = _kernel;
                _window.RunEngine();

                SetContentView(_window);
            });
        }

        protected virtual void SplashScene(Action action)
        {
            action();
        }

        void OnQuit(object m)
        {
            Finish();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy ();
            try {
                Console.WriteLine("try to dispose kernel");
                _kernel.Dispose ();    
                Console.WriteLine("kernel disposed!");
            }
            finally {
                // The process ends here whether or not kernel disposal succeeded, including when
                // setup never ran and _kernel is null.
                Java.Lang.Runtime.RunFinalizersOnExit (false);
                Java.Lang.Runtime.GetRuntime ().Exit (0);
                System.Environment.Exit(0);
            }
        }

        protected override void OnPause()
        {
            System.Diagnostics.Debug.WriteLine("Pausing");
            base.OnPause();
            if(_window != null) _window.Pause();
            // The GL context goes with the pause: textures and glyph sheets are invalidated.
            if(_bus != null) _bus.Publish("platform.pause");
            _paused = true;
            System.Diagnostics.Debug.WriteLine("Paused");
        }

        public override void OnBackPressed()
        {            
            base.OnBackPressed();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            if (_paused)
            {
                if(_window != null) _window.Resume();
                // _paused stays true, so the OnResume that Android calls after a restart still
                // runs the window's OnResume step.
                _paused = true;
            }
        }

        protected override void OnStart()
        {
            System.Diagnostics.Debug.WriteLine("Starting");
            base.OnStart();
            System.Diagnostics.Debug.WriteLine("OnStart!");
        }

        protected override void OnResume()
        {
            base.OnResume();
            System.Diagnostics.Debug.WriteLine("OnResume, paused = " + _paused);
            
            // Resume runs on every resume, including the first one after OnCreate; OnResume runs
            // only after a pause.
            if(_window != null) _window.Resume();
            if (_paused) {
                _paused = false;
                if(_window != null) _window.OnResume();
            }
            System.Diagnostics.Debug.WriteLine("Resumsed!");
        }
    }
}
