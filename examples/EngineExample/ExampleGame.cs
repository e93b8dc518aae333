// An example game for the engine (the engine ships none): one scene with a button and a text box
// under a line of text, and the activity that hosts it with the bus pointed at 127.0.0.1.
using Zero.Bus;
using Zero.Games.Engine;
using Zero.Games.Engine.Components;

namespace EngineExample
{
    public class ExampleApp : Application
    {
        public override void Init(IComponentContainer c)
        {
            base.Init(c);
            c.Register<MainScene>("main");
            c.Flow(null, "main");
        }
    }

    public class MainScene : GameScene
    {
        public MainScene(EngineContext context, ITextureManager textureManager, IBus bus) : base(context, textureManager, bus)
        {
        }

        public ImageButton Button { get; private set; }

        public TextBox Name { get; private set; }

        /// <summary>Textures are named within the scene's sheet, so they are asked for once the scene loads.</summary>
        public override void Load()
        {
            base.Load();
            Button = new ImageButton(_textureManager.Load("button")) { Id = "button", Pos = new Vector2(380, 300) };
            // The button moves the bus onto the game server, as the game's call does.
            Button.Clicked += c => _bus.Publish("system.application", 1);
            Name = new TextBox(new Vector2(400, 40)) { Id = "name", Pos = new Vector2(280, 420) };
            Add(Button);
            Add(Name);
        }

        public override void Draw(ICanvas canvas)
        {
            base.Draw(canvas);
            Font?.Draw(canvas, new Vector2(280, 200), "Zero engine example", Color.White);
        }
    }

    /// <summary>The game's preferences: numbers and texts, kept while the game runs.</summary>
    public class ExamplePreferences : AbsPreferences
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _values = new System.Collections.Generic.Dictionary<string, object>();

        public override void Init()
        {
            AddGetter<int>((key, fallback) => _values.TryGetValue(key, out var v) ? (int)v : fallback);
            AddSetter<int>((key, value) => _values[key] = value);
            AddGetter<string>((key, fallback) => _values.TryGetValue(key, out var v) ? (string)v : fallback);
            AddSetter<string>((key, value) => _values[key] = value);
        }
    }

    public class ExampleActivity : GameActivity<ExampleApp>
    {
        protected override string BalancerAddress => "127.0.0.1";
    }
}
