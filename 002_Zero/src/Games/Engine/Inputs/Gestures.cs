/*
 * Declares gesture kinds as bit flags, plus touch states.
 */
namespace Zero.Games.Engine.Inputs {
    using System;

    [Flags]
    public enum GestureType {
        None = 0,
        Tap = 1,
        TouchDown = 1 << 1,
        TouchUp = 1 << 2,
        Drag = 1 << 3,
        Flickr = 1 << 4,
        /// <summary>
        /// All is 0xff (255), covering the five defined bits (1+2+4+8+16 = 31) and three higher
        /// bits as well.
        /// </summary>
        All = 0xff,
    }

    public enum TouchState {
        Update,
        Pressed,
        Released,
        Moved,
    }

    internal interface IGestureProcessor {
        void Process(GestureData e);
    }
}
