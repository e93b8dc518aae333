// Stand-in for the Android system that runs an app: it starts the activity as Android would,
// drives its lifecycle, renders the GL view's frames at the view's rate, delivers touches and keys,
// plays the soft keyboard, and reports the intents the app asked to start.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using OpenTK.Platform.Android;

namespace Android.App
{
    public class Device
    {
        public const string Help = "commands: tap X Y | drag X1 Y1 X2 Y2 | flick X1 Y1 X2 Y2 | type TEXT | back | pause | resume | frame N | snapshot FILE.png | quit";

        private readonly Activity _activity;
        private int _intentsSeen;

        public Device(Activity activity, int width = 1280, int height = 720)
        {
            _activity = activity;
            Display.ScreenWidth = width;
            Display.ScreenHeight = height;
            activity.Resources.DisplayMetrics.WidthPixels = width;
            activity.Resources.DisplayMetrics.HeightPixels = height;
        }

        public TextWriter Output = Console.Out;

        /// <summary>Whether frames wait for the view's rate, as on a device.</summary>
        public bool RealTime = true;

        public AndroidGameView View => _activity.ContentViews.OfType<AndroidGameView>().FirstOrDefault();

        /// <summary>The launch: create, start, resume, then the first frame.</summary>
        public void Start()
        {
            _activity.PerformCreate(null);
            _activity.PumpUiThread();
            _activity.PerformStart();
            _activity.PerformResume();
            Frame();
        }

        public void Pause()
        {
            _activity.PerformPause();
            _activity.PerformStop();
        }

        public void Resume()
        {
            _activity.PerformRestart();
            _activity.PerformStart();
            _activity.PerformResume();
            Frame();
        }

        public void Destroy()
        {
            Pause();
            _activity.PerformDestroy();
        }

        /// <summary>Runs the UI thread's work and n frames of the GL view.</summary>
        public void Frame(int n = 1)
        {
            for (var i = 0; i < n; i++)
            {
                _activity.PumpUiThread();
                var view = View;
                var ms = view != null && view.Rate > 0 ? 1000 / view.Rate : 1000 / 30.0;
                if (RealTime)
                    Thread.Sleep((int)ms);
                view?.RenderFrame();
                Media.MediaPlayer.Advance(ms);
                _activity.PumpUiThread();
            }
            ReportIntents();
        }

        public void Touch(MotionEventActions action, float x, float y)
        {
            View?.DispatchTouchEvent(new MotionEvent(action, 0, new[] { x }, new[] { y }));
        }

        public void Tap(float x, float y)
        {
            Touch(MotionEventActions.Down, x, y);
            Frame();
            Touch(MotionEventActions.Up, x, y);
            Frame();
        }

        /// <summary>A finger moved over frames, 10 steps for a drag, 3 for a flick.</summary>
        public void Drag(float x1, float y1, float x2, float y2, int steps = 10)
        {
            Touch(MotionEventActions.Down, x1, y1);
            Frame();
            for (var i = 1; i <= steps; i++)
            {
                Touch(MotionEventActions.Move, x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
                Frame();
            }
            Touch(MotionEventActions.Up, x2, y2);
            Frame();
        }

        /// <summary>The soft keyboard types into the field it serves, then presses its action key.</summary>
        public void Type(string text)
        {
            var keyboard = (Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
            if (!keyboard.IsShowing || !(keyboard.Target is EditText field))
            {
                Output.WriteLine("(no keyboard is showing)");
                return;
            }
            // The whole text replaces the field's contents in one step, where a real soft keyboard
            // commits it through the input connection as it is typed.
            field.Text = text;
            Frame();
            field.OnEditorAction(field.ImeOptions == (Views.InputMethods.ImeAction)0x10000005 ? Views.InputMethods.ImeAction.Next : Views.InputMethods.ImeAction.Done);
            Frame();
        }

        public void Back()
        {
            var view = View;
            if (view == null || !view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back)) |
                !view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back)))
                _activity.OnBackPressed();
            Frame();
        }

        public void Snapshot(string path)
        {
            using (var image = SkiaSharp.SKImage.FromBitmap(OpenTK.Graphics.ES11.GL.Frame))
            using (var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
            using (var file = File.Create(path))
                data.SaveTo(file);
        }

        private void ReportIntents()
        {
            var intents = Context.StartedIntents.ToArray();
            for (; _intentsSeen < intents.Length; _intentsSeen++)
                Output.WriteLine("intent: " + intents[_intentsSeen]);
        }

        /// <summary>Carries out one command; false on quit.</summary>
        public bool Execute(string line)
        {
            var w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            switch (w[0])
            {
                case "tap": Tap(F(1), F(2)); break;
                case "drag": Drag(F(1), F(2), F(3), F(4)); break;
                case "flick": Drag(F(1), F(2), F(3), F(4), 3); break;
                case "type": Type(line.Trim().Substring(4).Trim()); break;
                case "back": Back(); break;
                case "pause": Pause(); break;
                case "resume": Resume(); break;
                case "frame": Frame(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                case "snapshot": Snapshot(w[1]); Output.WriteLine("wrote " + w[1]); break;
                case "quit": Destroy(); return false;
                default: Output.WriteLine(Help); break;
            }
            return true;
        }

        public void Run(TextReader input)
        {
            Start();
            Output.WriteLine(Help);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Output.WriteLine("> " + line);
                if (!Execute(line))
                    return;
            }
        }
    }
}
