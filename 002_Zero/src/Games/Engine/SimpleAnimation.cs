using System;

namespace Zero.Games.Engine
{
	/// <summary>
	/// Moves a value from one end to the other over the duration; calc gets the two ends and p,
	/// which runs from 1 at the start to 0 at the end.
	/// </summary>
	public class SimpleAnimation<T> : BaseAnimation
	{
		private readonly T _from;
		private readonly T _to;
		private readonly Func<T, T, float, T> _calc;

		public SimpleAnimation(object target, Setter setter, int duration, int delay, T from, T to, Func<T, T, float, T> calc)
			: base(target, setter, duration, delay)
		{
			_from = from;
			_to = to;
			_calc = calc;
		}

		protected override void DoUpdate(int ms)
		{
			var p = _duration <= 0 ? 0f : 1f - (float)_time / _duration;
			_setter(_calc(_from, _to, p));
		}
	}

	/// <summary>
	/// Motion by speed: at a constant speed (units per second) from 0, or accelerating from rest
	/// so that it reaches the end at the duration.
	/// </summary>
	public class SpeedAnimation : BaseAnimation
	{
		private readonly float _from;
		private readonly float _to;
		private readonly float _speed;
		private readonly bool _accelerate;

		public SpeedAnimation(object target, Setter setter, int duration, int delay, int speed)
			: base(target, setter, duration, delay)
		{
			_speed = speed;
		}

		public SpeedAnimation(object target, Setter setter, int duration, int delay, int from, int to)
			: base(target, setter, duration, delay)
		{
			_from = from;
			_to = to;
			_accelerate = true;
		}

		protected override void DoUpdate(int ms)
		{
			if (!_accelerate)
			{
				_setter(_speed * _time / 1000f);
				return;
			}
			var t = _duration <= 0 ? 1f : (float)_time / _duration;
			_setter(_from + (_to - _from) * t * t);
		}
	}

	/// <summary>
	/// Runs queued work at once on the calling thread: the engine keeps no worker threads.
	/// </summary>
	public class FakeThreadPool : Zero.Core.Threading.IThreadPool
	{
		public void Queue(Action action)
		{
			action();
		}

		public void Dispose() { }
	}
}
