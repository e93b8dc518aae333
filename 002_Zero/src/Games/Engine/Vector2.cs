using System;

namespace Zero.Games.Engine
{
	/// <summary>
	/// A point or size in design units.
	/// </summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static readonly Vector2 Zero = new Vector2(0, 0);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator *(Vector2 a, float k) => new Vector2(a.X * k, a.Y * k);
		public static Vector2 operator *(float k, Vector2 a) => new Vector2(a.X * k, a.Y * k);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static Vector2 operator /(Vector2 a, float k) => new Vector2(a.X / k, a.Y / k);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public float Length => (float)Math.Sqrt(X * X + Y * Y);

		public override bool Equals(object obj) => obj is Vector2 v && v == this;

		public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();

		public override string ToString() => "(" + X + ", " + Y + ")";
	}

	/// <summary>
	/// Four corners: a rectangle unless it was moved corner by corner.
	/// </summary>
	public class Quad : IShape
	{
		public Vector2 TopLeft;
		public Vector2 TopRight;
		public Vector2 BottomLeft;
		public Vector2 BottomRight;

		public Quad() { }

		public Quad(float x, float y, float w, float h)
		{
			TopLeft = new Vector2(x, y);
			TopRight = new Vector2(x + w, y);
			BottomLeft = new Vector2(x, y + h);
			BottomRight = new Vector2(x + w, y + h);
		}

		public Quad(Vector2 pos, Vector2 size) : this(pos.X, pos.Y, size.X, size.Y) { }

		public void Translate(Vector2 v)
		{
			TopLeft += v;
			TopRight += v;
			BottomLeft += v;
			BottomRight += v;
		}

		public void ToQuad(Quad quad)
		{
			quad.TopLeft = TopLeft;
			quad.TopRight = TopRight;
			quad.BottomLeft = BottomLeft;
			quad.BottomRight = BottomRight;
		}

		public Quad ToQuad() => this;

		public override string ToString() => TopLeft + "-" + BottomRight;
	}

	/// <summary>
	/// The part of the screen being drawn into, in design units.
	/// </summary>
	public struct ViewPort
	{
		public Vector2 Pos;
		public Vector2 Size;

		public ViewPort(Vector2 pos, Vector2 size)
		{
			Pos = pos;
			Size = size;
		}
	}

	/// <summary>
	/// The design resolution, the screen in design units, their ratio to pixels and the scene that
	/// is loading or showing.
	/// </summary>
	public class EngineContext
	{
		public Vector2 Resolution;
		public Vector2 ActualResolution;
		public Vector2 Ratio;
		public Vector2 Padding;
		public string CurrentScene;
	}

	/// <summary>
	/// A piece of another texture: it draws with the reference's GL texture and its own coordinates.
	/// </summary>
	public class SubTexture : Texture
	{
		public Texture Reference;

		public override uint Id
		{
			get { return Reference != null ? Reference.Id : 0; }
			set { }
		}

		public override Texture Root
		{
			get { return Reference != null ? Reference.Root : this; }
		}

		/// <summary>Loaded with its reference; reloading reloads the reference.</summary>
		public override bool Loaded
		{
			get { return Reference != null ? Reference.Loaded : base.Loaded; }
			set { base.Loaded = value; }
		}

		public override void Reload()
		{
			if (Reference != null)
				Reference.Reload();
			else
				base.Reload();
		}
	}

	/// <summary>
	/// A value that may come later; Then runs the action once it is there.
	/// </summary>
	public class Future<T>
	{
		private Action<T> _then;
		private T _value;

		public Future() { }

		public Future(T value)
		{
			Set(value);
		}

		public bool IsDone { get; private set; }

		public T Value
		{
			get { return _value; }
		}

		public void Set(T value)
		{
			Action<T> then;
			lock (this)
			{
				_value = value;
				IsDone = true;
				then = _then;
				_then = null;
			}
			if (then != null)
				then(value);
		}

		public void Then(Action<T> action)
		{
			lock (this)
			{
				if (!IsDone)
				{
					_then += action;
					return;
				}
			}
			action(_value);
		}
	}
}
