using System;
using Zero.Core.Kernel;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Engine
{
	/// <summary>
	/// Keeps the text box being edited: making one current activates it and opens the keyboard on
	/// the UI thread; clearing it closes the keyboard.
	/// </summary>
	internal class TextBoxContainer : ITextBoxContainer
	{
		private ITextBox _current;

		public ITextBox CurrentTextBox
		{
			get { return _current; }
			set
			{
				if (_current == value) return;
				var old = _current;
				_current = value;
				if (old != null) old.UnActive();
				if (value != null) value.Active();
				var window = Platform._window;
				if (window == null) return;
				if (value != null) Platform.RunOnUIThread(window.ShowKeyboard);
				else Platform.RunOnUIThread(window.HideKeyboard);
			}
		}
	}

	/// <summary>
	/// A one-line text box: a tap makes it the current text box; the keyboard's text comes back
	/// through Update, and Submit raises OnSubmit.
	/// </summary>
	public class TextBox : AbstractComponent, ITextBox
	{
		private string _text = "";

		public TextBox(Vector2 size)
		{
			Size = size;
			Tap += (c, pos) => Container.Instance.Get<IKernel>().Get<ITextBoxContainer>().CurrentTextBox = this;
		}

		public string Text
		{
			get { return _text; }
		}

		public InputType InputType { get; set; }

		public int Cursor { get; private set; }

		public bool IsPassword { get; set; }

		public bool Focusing { get; set; }

		public uint Color { get; set; } = 0xffffffff;

		public event Action<ITextBox, bool> ActiveChanged;
		public event Action OnSubmit;

		public override GestureType ConsumableGestures
		{
			get { return GestureType.Tap; }
		}

		/// <summary>The text as the keyboard has it; the cursor goes to pos, or to the end when pos is 0.</summary>
		public void Update(string text, int pos, bool commit = false)
		{
			_text = text ?? "";
			Cursor = pos > 0 ? Math.Min(pos, _text.Length) : _text.Length;
			Invalidate();
		}

		public void Active()
		{
			Focusing = true;
			if (ActiveChanged != null) ActiveChanged(this, true);
			Invalidate();
		}

		public void UnActive()
		{
			Focusing = false;
			if (ActiveChanged != null) ActiveChanged(this, false);
			Invalidate();
		}

		public void Submit()
		{
			if (OnSubmit != null) OnSubmit();
		}

		public override void Draw(ICanvas canvas)
		{
			var shown = IsPassword ? new string('*', _text.Length) : _text;
			if (Focusing) shown += "|";
			if (Font != null) Font.Draw(canvas, Vector2.Zero, shown, Color);
		}
	}
}
