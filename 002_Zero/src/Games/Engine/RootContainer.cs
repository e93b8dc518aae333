using System;
using System.Collections.Generic;
using Zero.Bus;
using Zero.Core.Kernel;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Engine
{
	/// <summary>
	/// The scene manager and render root: it starts the game's Application, keeps the registered
	/// scenes and states, hands gestures to the scenes, and draws a frame whenever something asked
	/// for a redraw, with "render.overlay" published for what draws over the scenes.
	/// </summary>
	internal class RootContainer : AbstractCompositeComponent, IComponentContainer, IEngineComponent
	{
		private class SceneInfo
		{
			public Type Screen;
			public Type Controller;
			public bool IgnoreInHistory;
			public GameScene Scene;
			public IController ControllerInstance;
			public Action<string, string> Action;
		}

		public const int DefaultFontSize = 28;
		public const int BigFontSize = 48;

		private readonly IKernel _kernel;
		private readonly IBus _bus;
		private readonly IInput _input;
		private readonly IGraphicsDevice _device;
		private readonly IFontFactory _fonts;
		private readonly Dictionary<string, SceneInfo> _states = new Dictionary<string, SceneInfo>();
		private readonly Stack<string> _history = new Stack<string>();
		private IFont _defaultFont;
		private IFont _bigFont;
		private bool _redraw = true;
		private string _state;

		public RootContainer(IKernel kernel, IBus bus, IInput input, IGraphicsDevice device, EngineContext context, IFontFactory fonts)
		{
			_kernel = kernel;
			_bus = bus;
			_input = input;
			_device = device;
			_fonts = fonts;
			Size = context.ActualResolution;
			Init(this);
		}

		public event Action<string> PreEnterState;
		public event Action<string> PostEnterState;

		public IFont DefaultFont
		{
			get { return _defaultFont ?? (_defaultFont = _fonts.Create("default", DefaultFontSize)); }
			set { _defaultFont = value; }
		}

		public IFont BigFont
		{
			get { return _bigFont ?? (_bigFont = _fonts.Create("default", BigFontSize)); }
			set { _bigFont = value; }
		}

		public GameScene CurrentScene { get; private set; }

		public bool NoWhereToGo
		{
			get { return _history.Count == 0; }
		}

		public string State
		{
			get { return _state; }
			set { Flow(_state, value); }
		}

		/// <summary>Loads the tree, then lets the game's Application register its scenes.</summary>
		public override void Load()
		{
			_input.All += OnGesture;
			_bus.Subcribe("component_container.redraw", o => Redraw());
			base.Load();
			_kernel.Get<Application>().Init(this);
		}

		public void Reload()
		{
			_device.Reload();
			Invalidate(true);
			Redraw();
		}

		public void DoUpdate(int ms)
		{
			Update(ms);
			if (!_redraw)
				return;
			_redraw = false;
			_device.RenderFrame(canvas =>
			{
				canvas.Clear();
				Draw(canvas);
				_bus.Publish("render.overlay", canvas);
			});
			UpdateNeeded = false;
			_bus.Publish("render.swap_buffers", null);
		}

		public void Redraw()
		{
			_redraw = true;
		}

		public void Register<TScreen, TController>(string name, bool preload = false, bool ignoreInHistory = false)
		{
			Register(name, typeof(TScreen), typeof(TController), preload, ignoreInHistory);
		}

		public void Register<TScreen>(string name, bool preload = false, bool ignoreInHistory = false)
		{
			Register(name, typeof(TScreen), null, preload, ignoreInHistory);
		}

		public void Register(string name, Action<string, string> action)
		{
			_states[name] = new SceneInfo { Action = action, IgnoreInHistory = true };
		}

		private void Register(string name, Type screen, Type controller, bool preload, bool ignoreInHistory)
		{
			var info = new SceneInfo { Screen = screen, Controller = controller, IgnoreInHistory = ignoreInHistory };
			_states[name] = info;
			if (preload)
				Build(info);
		}

		/// <summary>
		/// Goes from the state from to the state to, when from is the current state: the scene
		/// leaving is asked first (PreUnActive), then hidden, and the new one built if need be and
		/// shown.
		/// </summary>
		public void Flow(string from, string to)
		{
			if (from != _state || !_states.ContainsKey(to))
				return;
			if (PreEnterState != null)
				PreEnterState(to);
			var leaving = from != null ? _states[from] : null;
			if (leaving != null && leaving.Scene != null)
				leaving.Scene.PreUnActive().Then(ok =>
				{
					if (!ok) return;
					leaving.Scene.UnActive();
					if (leaving.ControllerInstance != null)
						leaving.ControllerInstance.UnActive();
					Enter(from, to);
				});
			else
				Enter(from, to);
		}

		private void Enter(string from, string to)
		{
			var info = _states[to];
			if (from != null && !_states[from].IgnoreInHistory)
				_history.Push(from);
			_state = to;
			if (info.Action != null)
				info.Action(from, to);
			else
			{
				Build(info);
				CurrentScene = info.Scene;
				info.Scene.BringToFront();
				info.Scene.Active();
				if (info.ControllerInstance != null)
					info.ControllerInstance.Active();
			}
			Redraw();
			if (PostEnterState != null)
				PostEnterState(to);
		}

		private void Build(SceneInfo info)
		{
			if (info.Scene != null)
				return;
			info.Scene = (GameScene)_kernel.New(info.Screen);
			Add(info.Scene);
			Mute(info.Scene);
			if (info.Controller != null)
			{
				info.ControllerInstance = (IController)_kernel.New(info.Controller, info.Scene);
				info.ControllerInstance.Init();
			}
		}

		/// <summary>A touch down moves the focus; every gesture goes to the topmost scene under it.</summary>
		private void OnGesture(GestureData data)
		{
			if (data.Type == GestureType.TouchDown)
				FocusPos = data.Pos;
			ConsumeGesture(data);
		}

		public override void Dispose()
		{
			_input.All -= OnGesture;
		}
	}
}
