// Stand-in for Android.Views, Android.Views.InputMethods, Android.Widget and Android.Text: views
// kept as objects with their layout, focus and listeners; touches and keys come from the device;
// the soft keyboard and the editor connection are recorded.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android's window, view, input method and widget types as plain objects. Windows and
    /// view groups only record the views, layout parameters and flags they are given. Sizes fall
    /// back to the static screen size in Display. Touches and keys reach a view only through
    /// DispatchTouchEvent and DispatchKeyEvent, which pass them to the registered listeners.
    /// InputMethodManager only records which view asked for the keyboard and whether it shows.
    /// </summary>
    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128 }

    public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum Keycode { Back = 4, Enter = 66, Del = 67 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Pointer1Down = 5, PointerUp = 6, Mask = 0xff }

    [Flags]
    public enum MetaKeyStates { None = 0 }

    public class Window : Java.Lang.Object
    {
        internal readonly HashSet<WindowFeatures> Features = new HashSet<WindowFeatures>();

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public List<View> AddedViews { get; } = new List<View>();

        public void AddContentView(View view, ViewGroup.LayoutParams parameters)
        {
            view.LayoutParameters = view.LayoutParameters ?? parameters;
            AddedViews.Add(view);
        }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>The screen the device has, in pixels.</summary>
        public static int ScreenWidth = 1280, ScreenHeight = 720;

        public int Width => ScreenWidth;

        public int Height => ScreenHeight;

        public void GetMetrics(Util.DisplayMetrics metrics)
        {
            metrics.WidthPixels = ScreenWidth;
            metrics.HeightPixels = ScreenHeight;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code, int unicodeChar = 0)
        {
            Action = action;
            KeyCode = code;
            UnicodeChar = unicodeChar;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int UnicodeChar { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float[] _x, _y;

        public MotionEvent(MotionEventActions action, int actionIndex, float[] x, float[] y)
        {
            Action = action;
            ActionIndex = actionIndex;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex { get; }
        public int PointerCount => _x.Length;

        public float GetX(int index) => _x[index];

        public float GetY(int index) => _y[index];
    }

    public interface ISurfaceHolder
    {
        void SetFixedSize(int width, int height);
        int Width { get; }
        int Height { get; }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        internal readonly List<IOnGlobalLayoutListener> Listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => Listeners.Add(listener);

        /// <summary>A layout pass, as after the keyboard opens or closes.</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in Listeners.ToArray())
                listener.OnGlobalLayout();
        }
    }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        private IOnTouchListener _touch;
        private IOnKeyListener _keys;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// RootView returns the view itself in this stub, unlike Android, which returns the topmost
        /// view of the hierarchy the view is attached to.
        /// </summary>
        public View RootView => this;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public OS.IBinder WindowToken { get; } = new OS.Binder();
        /// <summary>
        /// Width here is the layout parameters' positive width or else the screen width; Android
        /// instead reports the size the last layout pass gave the view.
        /// </summary>
        public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : Views.Display.ScreenWidth;
        public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : Views.Display.ScreenHeight;
        public Color BackgroundColor { get; private set; }
        public Graphics.Drawables.Drawable Background { get; private set; }

        public event EventHandler Click;

        /// <summary>
        /// RequestFocus always sets focus and returns true in this stub, ignoring Focusable;
        /// Android returns false and leaves focus alone when the view cannot take focus.
        /// </summary>
        public bool RequestFocus() => IsFocused = true;

        public void ClearFocus() => IsFocused = false;

        /// <summary>
        /// Does nothing here, whereas Android moves the view to the end of its parent's child
        /// order.
        /// </summary>
        public void BringToFront() { }

        public void SetOnTouchListener(IOnTouchListener listener) => _touch = listener;

        public void SetOnKeyListener(IOnKeyListener listener) => _keys = listener;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void SetBackgroundDrawable(Graphics.Drawables.Drawable drawable) => Background = drawable;

        public void SetPadding(int left, int top, int right, int bottom) { }

        /// <summary>
        /// Layout here replaces LayoutParameters with the new size, so Layout(10, 20, 110, 70)
        /// gives 100 by 50; Android leaves layout parameters alone and sets the view's bounds
        /// instead.
        /// </summary>
        public void Layout(int l, int t, int r, int b) => LayoutParameters = new ViewGroup.LayoutParams(r - l, b - t);

        /// <summary>The whole screen: the stand-in's keyboard takes no room.</summary>
        public void GetWindowVisibleDisplayFrame(Rect r)
        {
            r.Left = 0;
            r.Top = 0;
            r.Right = Views.Display.ScreenWidth;
            r.Bottom = Views.Display.ScreenHeight;
        }

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

        protected virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }

        /// <summary>The device delivers a touch.</summary>
        public bool DispatchTouchEvent(MotionEvent e) => _touch != null && _touch.OnTouch(this, e);

        /// <summary>The device delivers a key: first OnKeyPreIme, then the key listener.</summary>
        public bool DispatchKeyEvent(KeyEvent e) => OnKeyPreIme(e.KeyCode, e) || (_keys != null && _keys.OnKey(this, e.KeyCode, e));

        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class SurfaceView : View
    {
        private class SurfaceHolder : ISurfaceHolder
        {
            public int Width { get; private set; }
            public int Height { get; private set; }

            public void SetFixedSize(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder { get; } = new SurfaceHolder();
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public ViewGroup(Context context) : base(context) { }

        public List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            Children.Add(child);
            child.Parent = this;
        }

        public void AddView(View child, int width, int height)
        {
            child.LayoutParameters = new LayoutParams(width, height);
            AddView(child);
        }

        public void RemoveView(View child)
        {
            Children.Remove(child);
            child.Parent = null;
        }
    }
}

namespace Android.Text
{
    public enum InputTypes { ClassText = 1, ClassNumber = 2 }

    [Flags]
    public enum CapitalizationMode { None = 0 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum GetTextFlags { None = 0, WithStyles = 1 }

    [Flags]
    public enum ExtractedTextFlags { None = 0, SingleLine = 1 }

    public class CompletionInfo : Java.Lang.Object { }

    public class ExtractedTextRequest : Java.Lang.Object
    {
        public int Token;
    }

    public class ExtractedText : Java.Lang.Object
    {
        public ExtractedTextFlags Flags;
        public int SelectionEnd;
        public int SelectionStart;
        public int StartOffset;
        public Java.Lang.ICharSequence Text;
    }

    /// <summary>The soft keyboard: which view it serves, if it shows.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public View Target { get; private set; }

        public bool IsShowing { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            Target = view;
            // Always records the view and returns true here, ignoring the flags; on Android the
            // call can return false, for example when the view is not the one the input method
            // serves.
            return IsShowing = true;
        }

        public bool HideSoftInputFromWindow(OS.IBinder token, int flags)
        {
            var was = IsShowing;
            IsShowing = false;
            return was;
        }

        public void UpdateExtractedText(View view, int token, ExtractedText text) { }

        public void UpdateSelection(View view, int selStart, int selEnd, int candidatesStart, int candidatesEnd) { }
    }

    public class BaseInputConnection : Java.Lang.Object
    {
        private readonly View _view;

        public BaseInputConnection(View view, bool fullEditor)
        {
            _view = view;
        }

        public bool CommitText(string text, int newCursorPosition) => CommitText(new Java.Lang.String(text), newCursorPosition);

        public virtual bool ClearMetaKeyStates(MetaKeyStates states) => true;
        public virtual bool CommitCompletion(CompletionInfo text) => false;
        /// <summary>
        /// Inserts nothing and only returns true here; Android's BaseInputConnection writes the
        /// text into its editable.
        /// </summary>
        public virtual bool CommitText(Java.Lang.ICharSequence text, int newCursorPosition) => true;
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength) => true;
        public virtual bool FinishComposingText() => true;
        public virtual Text.CapitalizationMode GetCursorCapsMode(Text.CapitalizationMode reqModes) => Text.CapitalizationMode.None;
        public virtual ExtractedText GetExtractedText(ExtractedTextRequest request, GetTextFlags flags) => null;
        /// <summary>
        /// Always empty in this stub; Android's BaseInputConnection returns text from its editable.
        /// </summary>
        public virtual Java.Lang.ICharSequence GetTextAfterCursorFormatted(int length, GetTextFlags flags) => new Java.Lang.String("");
        public virtual Java.Lang.ICharSequence GetTextBeforeCursorFormatted(int length, GetTextFlags flags) => new Java.Lang.String("");
        public virtual bool PerformContextMenuAction(int id) => false;
        public virtual bool PerformEditorAction(ImeAction editorAction) => false;
        public virtual bool PerformPrivateCommand(string action, OS.Bundle data) => false;
        public virtual bool ReportFullscreenMode(bool enabled) => false;
        public virtual bool SendKeyEvent(KeyEvent e) => _view.DispatchKeyEvent(e);
        public virtual bool SetComposingText(Java.Lang.ICharSequence text, int newCursorPosition) => true;
        public virtual bool SetSelection(int start, int end) => true;
    }
}

namespace Android.Widget
{
    using Android.Views;
    using Android.Views.InputMethods;

    public enum Orientation { Horizontal, Vertical }

    public enum LayoutRules { AlignParentRight = 11, AlignParentTop = 10, CenterInParent = 13 }

    public class TextView : View
    {
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }

        private string _text = "";

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Text.TextChangedEventArgs(_text));
            }
        }

        public ImeAction ImeOptions { get; set; }
        public Text.InputTypes InputType { get; set; }
        public bool SingleLine { get; private set; }
        public float TextScaleX { get; set; } = 1;
        public Color TextColor { get; private set; }

        public event EventHandler<Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void Append(string text) => Text = _text + text;

        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;

        /// <summary>
        /// Ignored here, whereas Android fixes the text view's height to the given pixels.
        /// </summary>
        public void SetHeight(int pixels) { }

        public void SetWidth(int pixels) { }

        public void SetTextColor(Color color) => TextColor = color;

        public void SetTextSize(Util.ComplexUnitType unit, float size) { }

        public void SetTypeface(Typeface typeface, TypefaceStyle style) { }

        /// <summary>The keyboard's action key (Next or Done) on this field.</summary>
        public void OnEditorAction(ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs(action));
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

            public void AddRule(LayoutRules verb) => Rules[verb] = -1;

            public void AddRule(LayoutRules verb, int anchor) => Rules[verb] = anchor;
        }

        public RelativeLayout(Context context) : base(context) { }
    }
}
