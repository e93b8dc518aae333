using System;
using Zero.Games.Engine.Components;

namespace Zero.Games.Engine.Inputs
{
	/// <summary>
	/// One gesture: where it is and, for a drag, where it came from (Pos2); for a flick, its
	/// velocity in design units per second (Pos2).
	/// </summary>
	public class GestureData
	{
		public GestureType Type;
		public Vector2 Pos;
		public Vector2 Pos2;
	}

	/// <summary>A touch as the screen reports it, in pixels.</summary>
	public struct TouchEvent
	{
		public int Index;
		public int Time;
		public float X;
		public float Y;
		public TouchState State;
	}

	public static class TouchHelper
	{
		/// <summary>Whether the point, in the component's own space, lies on it.</summary>
		public static bool Contains(IComponent c, Vector2 pos)
		{
			return pos.X >= 0 && pos.Y >= 0 && pos.X < c.Size.X && pos.Y < c.Size.Y;
		}

		/// <summary>Hands the gesture to the matching event; false when nobody listens to it.</summary>
		public static bool Consume(IComponent c, GestureData data,
			Action<IComponent, Vector2> tap, Action<IComponent, Vector2> down, Action<IComponent, Vector2> up,
			Action<IComponent, Vector2, Vector2> drag, Action<IComponent, Vector2> flickr)
		{
			switch (data.Type)
			{
				case GestureType.Tap:
					return Raise(tap, c, data.Pos);
				case GestureType.TouchDown:
					return Raise(down, c, data.Pos);
				case GestureType.TouchUp:
					return Raise(up, c, data.Pos);
				case GestureType.Flickr:
					return Raise(flickr, c, data.Pos2);
				case GestureType.Drag:
					if (drag == null) return false;
					drag(c, data.Pos2, data.Pos);
					return true;
			}
			return false;
		}

		private static bool Raise(Action<IComponent, Vector2> action, IComponent c, Vector2 pos)
		{
			if (action == null) return false;
			action(c, pos);
			return true;
		}
	}

	/// <summary>
	/// Turns touches into gestures: down, then drags once the finger moves past a few units, then
	/// up with a tap (a short touch that did not drag) or a flick (a drag released fast).
	/// </summary>
	public class Input : IInput, ITouchEventProcessor
	{
		public const float DragDistance = 10f;
		public const int TapTime = 500;
		public const float FlickSpeed = 600f;

		private readonly EngineContext _context;
		private bool _down;
		private bool _dragging;
		private Vector2 _start;
		private Vector2 _last;
		private int _startTime;
		private int _lastTime;
		private Vector2 _velocity;

		public Input(EngineContext context)
		{
			_context = context;
		}

		public event Action<GestureData> All;

		public void Process(TouchEvent e)
		{
			if (e.State == TouchState.Update || e.Index != 0)
				return;
			var pos = new Vector2(e.X, e.Y) / _context.Ratio - _context.Padding;
			switch (e.State)
			{
				case TouchState.Pressed:
					_down = true;
					_dragging = false;
					_start = _last = pos;
					_startTime = _lastTime = e.Time;
					_velocity = Vector2.Zero;
					Raise(GestureType.TouchDown, pos, pos);
					break;
				case TouchState.Moved:
					if (!_down) return;
					if (!_dragging && (pos - _start).Length < DragDistance) return;
					_dragging = true;
					if (e.Time > _lastTime)
						_velocity = (pos - _last) * (1000f / (e.Time - _lastTime));
					Raise(GestureType.Drag, pos, _last);
					_last = pos;
					_lastTime = e.Time;
					break;
				case TouchState.Released:
					if (!_down) return;
					_down = false;
					Raise(GestureType.TouchUp, pos, pos);
					if (!_dragging && e.Time - _startTime <= TapTime)
						Raise(GestureType.Tap, pos, pos);
					else if (_dragging && _velocity.Length >= FlickSpeed)
						Raise(GestureType.Flickr, pos, _velocity);
					break;
			}
		}

		private void Raise(GestureType type, Vector2 pos, Vector2 pos2)
		{
			if (All != null)
				All(new GestureData { Type = type, Pos = pos, Pos2 = pos2 });
		}
	}
}
