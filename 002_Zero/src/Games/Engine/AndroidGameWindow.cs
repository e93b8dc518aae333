/*
 * Hosts the engine in an OpenGL ES 2.0 view. Touches are queued as they arrive and drained on each
 * rendered frame before the engine update, the back key and resume are published on the bus, and a
 * bus message swaps buffers. Text entry goes through a hidden single-line EditText whose contents
 * are mirrored into the current text box of a container resolved from the kernel, and layout
 * changes that show the keyboard closing clear that text box. TextBoxInputConnection keeps its own
 * text, caret and composing text and pushes them to the current text box and the input method.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Platform.Android;
using Zero.Core.Kernel;
using Zero.Core;
using Zero.Bus;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Inputs;
using Zero.Games.Engine.Impl;


namespace Zero.Games.Engine
{

	public class ScreenReceiver : BroadcastReceiver
	{

		public override void OnReceive(Context context, Intent intent)
		{

		}

	}

	/// <summary>
	/// Keeps a committed string with its caret and separate composing text, and every edit goes out
	/// through Update or Preview to the current text box.
	/// </summary>
	public class TextBoxInputConnection : BaseInputConnection
	{
		public override bool ClearMetaKeyStates(Android.Views.MetaKeyStates states)
		{
			return true;
		}


		public override bool CommitCompletion(Android.Views.InputMethods.CompletionInfo text)
		{
			return false;
		}

		/// <summary>
		/// Clears any composing text, inserts the committed text at the committed caret and moves
		/// both carets past it. For example, "ac" with the caret at 1 and "b" committed becomes
		/// "abc" with the caret at 2.
		/// </summary>
		public override bool CommitText(Java.Lang.ICharSequence text, int newCursorPosition)
		{
			_composing = "";
			_text = _text.Insert(_cursor, text.ToString());
			_cursor += text.Length();
			_currentCursor = _cursor;
			this.Update();
			return true;
		}
		/// <summary>
		/// Sends the text and caret to the current text box as final, then reports the same text
		/// and a collapsed selection to the input method with the token saved by GetExtractedText.
		/// </summary>
		private void Update()
		{
			_view.TextBoxContainer.CurrentTextBox.Update(_text, _cursor, true);
			_imm.UpdateExtractedText(_view, _token, new ExtractedText
			{
				Text = new Java.Lang.String(_text),
				SelectionStart = _cursor,
				SelectionEnd = _cursor,
				Flags = ExtractedTextFlags.SingleLine
			});
			_imm.UpdateSelection(_view, _cursor, _cursor, _cursor, _cursor);
		}

		/// <summary>
		/// Empty text returns at once. Otherwise up to leftLength characters before the caret and
		/// up to rightLength after it are removed, and the caret moves to the start of the gap.
		/// Example: "abcd" with the caret at 3 and leftLength 1 becomes "abd" with the caret at 2.
		/// </summary>
		public override bool DeleteSurroundingText(int leftLength, int rightLength)
		{
			if (_text == "") return true;
			// The end of the deleted span is taken from the caret before it moves and is clamped
			// to the text length.
			var end = Math.Min(_text.Length, _cursor + rightLength);
			_cursor -= leftLength;
			if (_cursor < 0) _cursor = 0;
			_currentCursor = _cursor;
			_text = _text.Remove(_cursor, end - _cursor);
			Update();
			return true;
		}

		public override bool FinishComposingText()
		{
			return true;
		}

		public override Android.Text.CapitalizationMode GetCursorCapsMode(Android.Text.CapitalizationMode reqModes)
		{
			return reqModes;
		}

		public override ExtractedText GetExtractedText(ExtractedTextRequest request, GetTextFlags flags)
		{
			// The token is kept so later Update calls can report extracted text against the same
			// request.
			_token = request.Token;

			return new ExtractedText
			{
				Text = new Java.Lang.String(_text),
				SelectionEnd = _text.Length - 1,
				SelectionStart = 0,
				Flags = ExtractedTextFlags.SingleLine,
				StartOffset = _text.Length - 1
			};
		}

		public override Java.Lang.ICharSequence GetTextAfterCursorFormatted(int length, GetTextFlags flags)
		{
			// Reads from the caret that includes composing text, in the text with the composing
			// part inserted. For example, "abc" with the caret at 1 and "x" composing gives
			// "axbc"; with the caret at 2 and length 5, the length is cut to 2 and "bc" is
			// returned.
			int start = _currentCursor;
			int sublen = length;

			string temp = _text.Insert(_cursor, _composing);
			if (start + length > temp.Length) sublen = temp.Length - start;
			if (sublen < 0) return new Java.Lang.String("");
			string sub = temp.Substring(start, sublen);
			return new Java.Lang.String(sub);
		}

		public override Java.Lang.ICharSequence GetTextBeforeCursorFormatted(int length, GetTextFlags flags)
		{
			// When fewer than length characters lie before the caret, the start is clamped to 0
			// and the length shrinks to match. For example, "axbc" with the caret at 2 and length
			// 5 starts at -3, shrinks to 2 and returns "ax".
			int start = _currentCursor - length;
			int sublen = length;

			string temp = _text.Insert(_cursor, _composing);

			if (start < 0)
			{
				sublen += start;
				start = 0;
			}
			if (sublen + start > temp.Length) sublen = temp.Length - start;
			string sub = temp.Substring(start, sublen);
			return new Java.Lang.String(sub);
		}

		public override bool PerformContextMenuAction(int id)
		{
			return false;
		}

		public override bool PerformEditorAction(ImeAction editorAction)
		{
			// Any editor action ends editing by clearing the current text box.
			if (_view.TextBoxContainer != null) _view.TextBoxContainer.CurrentTextBox = null;
			return false;
		}

		public override bool PerformPrivateCommand(string action, Bundle data)
		{
			return base.PerformPrivateCommand(action, data);
		}

		public override bool ReportFullscreenMode(bool enabled)
		{
			// We don't want soft keyboard to affect screen layout in landscape orientation.
			return false;
		}

		public override bool SendKeyEvent(KeyEvent e)
		{
			System.Console.WriteLine(e);
			// Only key releases change anything. Enter clears the current text box and consumes
			// the event, a digit is added to the composing text, previewed and committed through
			// the base class, and Delete removes the character before the committed caret.
			if (e.Action == KeyEventActions.Up && e.KeyCode == Keycode.Enter)
			{
				if (_view.TextBoxContainer != null) _view.TextBoxContainer.CurrentTextBox = null;

				return true;
			}

			char ch = (char)e.UnicodeChar;
			if (Char.IsDigit(ch) && e.Action == KeyEventActions.Up)
			{
				_composing += ch.ToString();
				this.Preview();
				base.CommitText(_composing, _currentCursor);
			}
			if (e.KeyCode == Keycode.Del && e.Action == KeyEventActions.Up && _text.Length > 0 && _cursor > 0)
			{
				_text = _text.Remove(_cursor - 1, 1);
				_cursor--;
				_currentCursor = _cursor;
				Update();
			}
			return false;
		}

		public override bool SetComposingText(Java.Lang.ICharSequence text, int newCursorPosition)
		{
			// Composing text is only previewed and is not committed to _text.
			_composing = text.ToString();
			if (_composing == null) _composing = "";
			Preview();
			return true;
		}

		public override bool SetSelection(int start, int end)
		{
			return true;
		}

		private AndroidGameWindow _view;
		/// <summary>
		/// Caret in _text, not counting composing text.
		/// </summary>
		private int _cursor;

		private string _text = "";
		private string _composing = "";
		private int _token;
		private InputMethodManager _imm;
		/// <summary>
		/// Caret after any composing text, set by Preview and reset to _cursor on every commit or
		/// delete.
		/// </summary>
		private int _currentCursor;

		/// <summary>
		/// Needs a current text box when it is built, because the text and caret are copied from
		/// it.
		/// </summary>
		public TextBoxInputConnection(AndroidGameWindow view) :
			base(view, true)
		{
			_view = view;
			_text = _view.TextBoxContainer.CurrentTextBox.Text;
			_cursor = _view.TextBoxContainer.CurrentTextBox.Cursor;

			_currentCursor = _cursor;
			_imm = (InputMethodManager)Platform.Activity.GetSystemService(Context.InputMethodService);
			Update();
		}
		/// <summary>
		/// Shows the text with the composing part inserted, marked not final, and moves only
		/// _currentCursor. For example, "abc" with the caret at 1 and "xy" composing displays
		/// "axybc" with the caret at 3.
		/// </summary>
		private void Preview()
		{
			var t = _text.Insert(_cursor, _composing);
			_currentCursor = _cursor + _composing.Length;
			_view.TextBoxContainer.CurrentTextBox.Update(t, _currentCursor, false);
		}

	}

	public class AndroidGameWindow : AndroidGameView, View.IOnTouchListener, IJavaObject, IDisposable, ViewTreeObserver.IOnGlobalLayoutListener
	{

		/// <summary>
		/// Marked for injection. OnRenderFrame uses it on every frame, so it must be set before
		/// rendering starts.
		/// </summary>
		[Inject]
		private readonly ITouchEventProcessor _eventProcessor = null;
		private readonly IGameEngine _engine;
	
		private readonly Stopwatch _watch = Stopwatch.StartNew();

		/// <summary>
		/// Concurrent because OnTouch adds events and OnRenderFrame drains them, and these may run
		/// on different threads.
		/// </summary>
		private ConcurrentQueue<TouchEvent> _touchQueue = new ConcurrentQueue<TouchEvent>();
		private readonly IBus _bus;
		private readonly Action _unsubscribe;
		private readonly EngineContext _engineContext;

		/// <summary>
		/// Stopwatch milliseconds at the previous frame, used to compute each frame's delta.
		/// </summary>
		private long _lastUpdate;
		private bool _reload;
		/// <summary>
		/// Starts true so that the first layout without a keyboard also clears the current text
		/// box.
		/// </summary>
		private bool _keyboardShowed = true;
		private bool _firstResized;
		private ITextBoxContainer _textBoxContainer;

		public ITextBoxContainer TextBoxContainer
		{
			get
			{
				// Resolved from the kernel on first use and then cached.
				if (_textBoxContainer == null)
					_textBoxContainer = Container.Instance.Get<IKernel>().Get<ITextBoxContainer>();
				return _textBoxContainer;
			}
		}
		EditText _text;
		
		private EditText InitText()
		{
			// The field is created at zero size and added with a 1×1 size. The game view is then
			// brought in front of it, so the game view keeps drawing over it while it still takes
			// keyboard input.
			EditText text = new EditText(Platform.Activity)
			{
				LayoutParameters = new ViewGroup.LayoutParams(0, 0),
				ImeOptions = (ImeAction)0x10000000
			};
			text.SetSingleLine(true);
			text.TextChanged += OnTextChange;
			text.EditorAction += OnTextEdit;
			Platform.Activity.AddContentView(text, new ViewGroup.LayoutParams(1, 1));
			this.BringToFront();
			Platform.Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
			return text;
		}

		private void OnTextEdit(object sender, TextView.EditorActionEventArgs e)
		{
			// Finishing an edit pushes the field's text as final with the caret at 0. Next moves
			// to the following text box when there is one, and any other case submits and clears
			// the current box.
			if (TextBoxContainer.CurrentTextBox == null) return;
			EditText text = (EditText)sender;
			TextBoxContainer.CurrentTextBox.Update(text.Text, 0, true);
			var next = NextTextBox();
			if (e.ActionId == ImeAction.Next && next != null)
			{				
				TextBoxContainer.CurrentTextBox = next;
			}
			else
			{				
				TextBoxContainer.CurrentTextBox.Submit();
				TextBoxContainer.CurrentTextBox = null;
			}
		}
		
		private void OnTextChange(object sender, TextChangedEventArgs e)
		{
			EditText text = (EditText)sender;
			if (TextBoxContainer.CurrentTextBox == null) return;
			// Each change is mirrored into the current text box as not final.
			TextBoxContainer.CurrentTextBox.Update(text.Text, 0, false);
		}

		public void ShowKeyboard()
		{
			// The hidden field is created on the first call, even when no text box is current.
			if (_text == null)
			{
				_text = InitText();
			}
			if (TextBoxContainer.CurrentTextBox == null) return;
			// The text is read before the field is cleared, because clearing raises TextChanged,
			// which pushes an empty string to the current text box.
			var text = TextBoxContainer.CurrentTextBox.Text;
			if (NextTextBox() == null)
				_text.ImeOptions = (ImeAction)0x10000006;
			else
				_text.ImeOptions = (ImeAction)0x10000005;

			switch(TextBoxContainer.CurrentTextBox.InputType)
			{
				case InputType.Number:
					{
						_text.InputType = Android.Text.InputTypes.ClassNumber;
						break;
					}
				default:
					{
						_text.InputType = Android.Text.InputTypes.ClassText;
						break;
					}
			}

			_text.Text = "";
			_text.FocusableInTouchMode = true;
			_text.RequestFocus();
			var imm = (InputMethodManager)Platform.Activity.GetSystemService(Context.InputMethodService);
			// The keyboard is hidden and then shown with force, so it reopens with the input type
			// and options just set.
			imm.HideSoftInputFromWindow(_text.WindowToken, 0);
			imm.ShowSoftInput(_text, ShowFlags.Forced);
			_text.Append(text);
			TextBoxContainer.CurrentTextBox.Update(text, 0, false);
		}

		public void HideKeyboard()
		{
			InputMethodManager imm = (InputMethodManager)Platform.Activity.GetSystemService(Context.InputMethodService);
			if (_text != null)
			{
				imm.HideSoftInputFromWindow(_text.WindowToken, 0);
				_text.ClearFocus();
			}
			// Focus returns to the game view so its key handling resumes.
			RequestFocus();
		}

		private ITextBox NextTextBox()
		{
			// Returns the component right after the current text box among its parent's
			// components, or null when that is the last one or is not a text box. The current text
			// box must be non-null. If it is not in the list, the index -1 makes the first
			// component the candidate.
			var components = TextBoxContainer.CurrentTextBox.Parent.GetComponents(c => true);
			int idx = components.IndexOf(TextBoxContainer.CurrentTextBox);
			int nx = idx + 1;
			if (nx >= components.Count) return null;
			var cmp = components[nx] as ITextBox;
			if (cmp == null) return null;
			return cmp;
		}

		public AndroidGameWindow(Context context, 
		                  IGameEngine engine, 
		                  IBus bus, 
		                  IKernel kernel, EngineContext engineContext) : base(context)
		{
			_engine = engine;
			_bus = bus;
			_engineContext = engineContext;
			// The action returned by the subscription is kept so Dispose can unsubscribe.
			_unsubscribe = _bus.Subcribe("render.swap_buffers", v => this.SwapBuffers());
			Init();
			Load += LoadEngine;
			Platform._window = this;
		}

		private void LoadEngine(object sender, EventArgs e)
		{
			// The handler removes itself, so the GL context is made current only on the first
			// Load.
			Load -= LoadEngine;
			this.MakeCurrent();

		}

		public void RunEngine()
		{
			_engine.Load();
			// The frame rate grows with the width of the actual resolution: below 800 it is 30,
			// from 800 to 1200 it is 35, and above 1200 it is 40. For example, 1280 gives 40 and
			// 1200 gives 35.
			int hz = 30;
			if (_engineContext.ActualResolution.X >= 800) hz = 35;
			if (_engineContext.ActualResolution.X > 1200) hz = 40;
			Run(hz);
			_engine.Start();
		}

		private void Init()
		{
			FocusableInTouchMode = true;
			SetOnTouchListener(this);
			RequestFocus();
			// The visible frame is recorded before FixSize changes the surface, so later
			// configuration changes can restore it.
			LoadOriginSize();
			FixSize();
			ViewTreeObserver.AddOnGlobalLayoutListener(this);
		}


		/// <summary>
		/// Forces landscape and fixes the surface buffer at the actual resolution, truncated to
		/// whole pixels, so rendering happens at that size whatever the view's size.
		/// </summary>
		internal void FixSize()
		{
			Platform.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
			int intW = (int)_engineContext.ActualResolution.X;
			int intH = (int)_engineContext.ActualResolution.Y;
			Console.WriteLine("Set size {0},{1}", intW, intH);
			Holder.SetFixedSize(intW, intH);
		}

		private TouchState ToTouchState(MotionEventActions e)
		{
			switch (e)
			{
				case MotionEventActions.Up:
				case MotionEventActions.PointerUp:
					return TouchState.Released;
				case MotionEventActions.Down:
				case MotionEventActions.Pointer1Down:
					return TouchState.Pressed;
				case MotionEventActions.Move:
					return TouchState.Moved;
			}
			// Any other action, such as a cancel, maps to Update.
			return TouchState.Update;
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			// Only the pointer at the action index is recorded, timed by the window's stopwatch,
			// and every touch is consumed.
			_touchQueue.Enqueue(new TouchEvent
			{
				Index = e.ActionIndex,
				Time = (int)_watch.ElapsedMilliseconds,
				X = e.GetX(e.ActionIndex),
				Y = e.GetY(e.ActionIndex),
				State = ToTouchState(e.ActionMasked) 
			});
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			Platform.Activity.RunOnUiThread(() =>
			                                {
			});
			// Unsubscribes from buffer swaps before the view is torn down.
			_unsubscribe();
			base.Dispose(disposing);
		}

		protected override void CreateFrameBuffer()
		{
			// The version must be set before the base class creates the frame buffer.
			GLContextVersion = GLContextVersion.Gles2_0;
			base.CreateFrameBuffer();
		}

		protected override void OnRenderFrame(FrameEventArgs e)
		{
			base.OnRenderFrame(e);
			// On the first frame the delta covers the time since the window was built.
			int delta = (int)(_watch.ElapsedMilliseconds - _lastUpdate);
			_lastUpdate = _watch.ElapsedMilliseconds;
			// A resume flagged by OnResume is published once, here on the render loop, before
			// input is processed, and the engine reloads what the lost GL context held.
			if (_reload)
			{
				_bus.Publish("platform.resume");
				_engine.Reload();
				_reload = false;
			}
			// When no touch is waiting, one Update-state event with the current time is sent, so
			// the processor still runs once per frame before the engine update.
			if (_touchQueue.Count > 0)
			{
				TouchEvent evt;
				while (_touchQueue.TryDequeue(out evt))
				{
					_eventProcessor.Process(evt);
				}
			}
			else
			{
				_eventProcessor.Process(new TouchEvent { State = TouchState.Update, Time = (int)_watch.ElapsedMilliseconds });
			}

			_engine.Update(delta);
		}

		public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
		{
			// Back is taken before the input method sees it. Both press and release are consumed,
			// but only the release is published.
			if (e.KeyCode == Keycode.Back)
			{
				if (e.Action == KeyEventActions.Up)
					_bus.Publish("platform.back");
				return true;
			}
			return base.OnKeyPreIme(keyCode, e);
		}

		public void OnGlobalLayout()
		{
			Rect r = new Rect();
			this.RootView.GetWindowVisibleDisplayFrame(r);

			// A gap of more than 100 pixels between the root height and the visible frame counts
			// as an open keyboard. For example, 720 against 400 visible gives 320. Only the change
			// from open to closed clears the current text box.
			int heightDiff = this.RootView.Height - (r.Bottom - r.Top);
			if (heightDiff > 100)
			{
				_keyboardShowed = true;
			}
			else
			{
				if (_keyboardShowed) this.TextBoxContainer.CurrentTextBox = null;
				_keyboardShowed = false;
			}
		}

		private int _originH;
		private int _originW;

		private void LoadOriginSize()
		{
			Rect r = new Rect();
			this.GetWindowVisibleDisplayFrame(r);
			_originW = r.Width();
			_originH = r.Height();
		}

		protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			// Resets the layout to the visible size recorded at start-up, so a configuration
			// change does not resize the view.
			this.LayoutParameters.Width = _originW;
			this.LayoutParameters.Height = _originH;
		}

		private bool _resuming;
		public void OnResume()
		{
			// Flags a reload that the next rendered frame carries out, then resumes the render
			// loop.
			_reload = true;
			this.Resume();
		}
	}
}
