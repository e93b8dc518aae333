/*
 * Declares a text box component whose text and cursor position are set together through Update,
 * with commit defaulting to false, plus number input, password mode, activation, focus and submit
 * events. A text box container tracks the current text box.
 */
namespace Zero.Games.Engine {
    using System;
    using Zero.Games.Engine.Components;

    public enum InputType {
        Normal,
        Number,
    }

    public interface ITextBox : IComponent {
        string Text { get; }

        InputType InputType { get; set; }

        int Cursor { get; }

        void Update(string text, int pos, bool commit = false);

        bool IsPassword { get; set; }

        void Active();

        void UnActive();

        bool Focusing { get; set; }

        void Submit();

        event Action<ITextBox, bool> ActiveChanged;
        event Action OnSubmit;
    }

    public interface ITextBoxContainer {
        ITextBox CurrentTextBox { get; set; }
    }
}
