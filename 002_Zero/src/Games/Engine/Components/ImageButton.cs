/*
 * Button that draws a texture over its whole size, tinted while focused, and raises Clicked on a
 * tap.
 */
using System;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Engine.Components
{
    public class ImageButton : AbstractComponent
    {
        private Texture _texture;

        public ImageButton(Texture texture)
        {
            Texture = texture;
            Blur += OnBlur;
            Focus += OnFocus;
            Tap += OnTap;
        }

        public event Action<IComponent> Clicked;

        protected Texture Texture
        {
            get { return _texture; }
            set
            {
                _texture = value;
                // The component takes the texture's size, so the button always matches its image.
                Size = value.Size;
            }
        }

        /// <summary>
        /// Focus and Blur invalidate the button so the tint change is drawn for real rather than
        /// replayed from the cache.
        /// </summary>
        private void OnBlur(IComponent obj)
        {
            Invalidate();
        }

        private void OnFocus(IComponent obj)
        {
            Invalidate();
        }

        private void OnTap(IComponent c, Vector2 v)
        {
            if (Clicked != null) Clicked(this);
        }

        public override GestureType ConsumableGestures {
            get { return GestureType.Tap | GestureType.TouchDown | GestureType.TouchUp; }
        }

        public override void Draw(ICanvas canvas)
        {
            // The focused branch tints with a color whose four channels are all 128; otherwise
            // uint.MaxValue, with all bits set, is passed as the color.
            if (IsFocus)
                canvas.Draw(new Quad(Vector2.Zero, Size), Texture, null, Color.FromArgb(128, 128, 128, 128), Effect.AlphaBlend, 255);
            else
                canvas.Draw(new Quad(Vector2.Zero, Size), Texture, null, uint.MaxValue, Effect.AlphaBlend, 255);
        }
    }
}
