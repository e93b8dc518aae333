/*
 * Checks the engine's building blocks directly, with few or no frames: easing curves, money
 * formatting, AnimationMaster replacement, drawing order, clipping and gesture dispatch in a
 * component tree, dirty flags, touch-to-gesture recognition, Worker timing, the texture index
 * format, font metrics and preferences. RecordingCanvas with the Box and Group helpers lets a tree
 * be drawn and tapped without rendering, each Box recording its id, clip and offset. The class
 * still joins the "engine" collection and enters the shared EngineRun, which the Animate check
 * needs for frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zero.Bus;
using Zero.Games.Engine;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Impl;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Tests
{
    /// <summary>A canvas that keeps what is drawn, with the clip it was drawn in.</summary>
    public class RecordingCanvas : ICanvas
    {
        /// <summary>
        /// Filled only by Box.Draw, since every drawing overload here does nothing: each entry is
        /// the component's id, the canvas's ViewPort at that moment and the Add offset.
        /// </summary>
        public readonly List<(string Id, ViewPort Clip, Vector2 Pos)> Drawn = new List<(string, ViewPort, Vector2)>();
        public ViewPort ViewPort { get; set; } = new ViewPort(Vector2.Zero, new Vector2(100, 100));
        public int Alpha { get; set; } = 255;
        public Vector2 Add { get; set; }
        public int Intructions => Drawn.Count;
        public void Draw(float x, float y, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None) { }
        public void Draw(Vector2 pos, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None) { }
        public void Draw(IShape shape, Texture texture, IShape source = null, uint color = 0xffffffff, Effect effect = Effect.None, byte alpha = 255) { }
        public void DrawColor(IShape shape, Texture texture, IShape source = null, uint colorA = 0xffffffff, uint colorB = 0xffffffff, Effect effect = Effect.None, byte alpha = 255) { }
        public void Draw(IList<DrawRecord> records) { }
        public void Clear(uint color = 0xff000000) { }
        public void AddRecorder(IList<DrawRecord> logs) { }
        public void RemoveRecorder(IList<DrawRecord> logs) { }
        public void DrawFullScreen(Texture texture, uint color = 0xffffffff, Effect effect = Effect.None) { }
    }

    public class Box : AbstractComponent
    {
        public Box(string id, float x, float y, float w, float h)
        {
            Id = id;
            Pos = new Vector2(x, y);
            Size = new Vector2(w, h);
            _enableCache = false;
        }

        public override GestureType ConsumableGestures => GestureType.Tap;

        /// <summary>
        /// The cast ties Box to RecordingCanvas: drawn on any other canvas it throws
        /// InvalidCastException.
        /// </summary>
        public override void Draw(ICanvas canvas) => ((RecordingCanvas)canvas).Drawn.Add((Id, canvas.ViewPort, canvas.Add));
    }

    public class Group : AbstractCompositeComponent
    {
        public Group(float w, float h)
        {
            Size = new Vector2(w, h);
            _enableCache = false;
        }
    }

    /// <summary>The rules the engine's jobs rest on.</summary>
    [Collection("engine")]
    public class EngineRulesTests
    {
        private readonly EngineRun _run;

        public EngineRulesTests(EngineRun run)
        {
            _run = run.Enter();
        }

        [Fact]
        public void Easing_CurvesStartAndEndWhereTheySay()
        {
            // Worked values: CubeOut at half time is 1 − (1 − 0.5)³ = 0.875, CubeIn is 0.5³ =
            // 0.125, and Linear(10, 10, 0.5) = 10 + 10 × 0.5 = 15, so the second argument is the
            // change, not the end value.
            Assert.Equal(0.875f, AnimationEasing.CubeOut(0, 1, 0.5f), 4);
            Assert.Equal(0.125f, AnimationEasing.CubeIn(0, 1, 0.5f), 4);
            Assert.Equal(15f, AnimationEasing.Linear(10, 10, 0.5f));
            foreach (Easing easing in new[] { Easing.Linear, Easing.CubeIn, Easing.CubeOut, Easing.SquareIn, Easing.SquareOut, Easing.BounceIn, Easing.BounceOut })
            {
                // Every curve from 0 by 1 must start at 0 and end at 1; rounding to four places
                // absorbs float error.
                var f = AnimationEasing.GetFunc(easing);
                Assert.Equal((0f, 1f), ((float)Math.Round(f(0, 1, 0), 4), (float)Math.Round(f(0, 1, 1), 4)));
            }
            // The int cast truncates, so the last value is exactly the target only if the curve is.
            var last = -1;
            var bounce = new object().Animate("v", Easing.BounceIn, v => last = v, 0, 100, 100);
            _run.FramesUntil(() => bounce.IsCompleted);
            Assert.Equal(100, last);
            // Read as elapsed time and duration, both are asked at their midpoint, 2.5 of 5 and
            // 0.5 of 1, where an in-out curve from 0 by 1 stands at 0.5.
            Assert.Equal(0.5, XEasing.EaseInOutQuad(0, 2.5, 0, 1, 5), 4);
            Assert.Equal(0.5, XEasing.EaseInOutCubic(0, 0.5, 0, 1, 1), 4);
        }

        [Fact]
        public void Analytics_MoneyIsCultureFree()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Vietnamese formatting uses a comma as decimal separator, so "12.5" shows the
            // formatting ignores the current culture; finally restores the culture for later
            // tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("vi-VN");
            try
            {
                Assert.Equal("12.5", Zero.Games.Engine.Tracking.GAPayLoad.FormatMoney(12.5));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnimationMaster_KeepsOneAnimationPerTargetAndProperty()
        {
            var bus = new Bus.Bus();
            var redraws = 0;
            bus.Subcribe("component_container.redraw", o => redraws++);
            // The master publishes "component_container.redraw" on the bus it is given; the
            // counter records how many updates did so.
            var master = new AnimationMaster(bus);
            var target = new object();
            var values = new List<float>();
            var first = new FloatAnimation(target, v => values.Add((float)v), 100, 0, 0, 10);
            var completed = 0;
            first.Completed += o => completed++;
            master.AddAnimation(target, "x", first);
            // Read as duration 100 from 0 to 10, 50 of 100 sets 5.
            master.DoUpdate(50);
            var second = new FloatAnimation(target, v => values.Add((float)v), 100, 0, 100, 200);
            // Adding again for the same target and "x" replaces the first animation: it is marked
            // completed, but its Completed event never fires.
            master.AddAnimation(target, "x", second);
            // 150 is past the second animation's 100, so it jumps to its end value 200; the next
            // update finds nothing left and neither sets a value nor redraws, giving two redraws
            // in all.
            master.DoUpdate(150);
            master.DoUpdate(10);

            Assert.True(first.IsCompleted);
            Assert.Equal(0, completed);
            Assert.Equal(new[] { 5f, 200f }, values);
            Assert.Equal(2, redraws);
        }

        [Fact]
        public void ComponentTree_DrawsInOrderClippedToTheParent_AndDispatchesToTheTopmost()
        {
            var root = new Group(100, 100);
            var a = new Box("a", 10, 10, 50, 50);
            // b at 40 with size 100 overruns the 100-wide root, so its clip is cut to 100 − 40 =
            // 60 each way.
            var b = new Box("b", 40, 40, 100, 100);
            root.Add(a);
            root.Add(b);
            var canvas = new RecordingCanvas();
            root.Draw(canvas);
            Assert.Equal(new[] { "a", "b" }, canvas.Drawn.Select(d => d.Id));
            Assert.Equal(new Vector2(60, 60), canvas.Drawn[1].Clip.Size);

            a.BringToFront();
            canvas.Drawn.Clear();
            root.Draw(canvas);
            Assert.Equal(new[] { "b", "a" }, canvas.Drawn.Select(d => d.Id));

            var tapped = new List<string>();
            a.Tap += (c, p) => tapped.Add(c.Id + " " + p);
            b.Tap += (c, p) => tapped.Add(c.Id + " " + p);
            // (45, 45) lies in both boxes; a, now on top, gets it in its own coordinates as 45 −
            // 10 = 35, while (90, 90) is past a's edge at 60, so b gets 90 − 40 = 50.
            root.ConsumeGesture(new GestureData { Type = GestureType.Tap, Pos = new Vector2(45, 45) });
            root.ConsumeGesture(new GestureData { Type = GestureType.Tap, Pos = new Vector2(90, 90) });
            Assert.Equal(new[] { "a (35, 35)", "b (50, 50)" }, tapped);

            // A flick's velocity reaches the child unchanged by where it stands.
            var pad = new Pad { Pos = new Vector2(0, 40) };
            var velocity = Vector2.Zero;
            pad.Flickr += (c, v) => velocity = v;
            root.Add(pad);
            // The pad spans 0 to 300 across and 40 to 240 down, so (20, 60) hits it; Pos2 carries
            // the velocity.
            root.ConsumeGesture(new GestureData { Type = GestureType.Flickr, Pos = new Vector2(20, 60), Pos2 = new Vector2(1000, 0) });
            Assert.Equal(new Vector2(1000, 0), velocity);
            root.Remove(pad);

            root.Remove(a);
            canvas.Drawn.Clear();
            root.Draw(canvas);
            Assert.Equal(new[] { "b" }, canvas.Drawn.Select(d => d.Id));
        }

        [Fact]
        public void ComponentTree_InvalidatingAChildDirtiesItsParent()
        {
            var root = new Group(100, 100);
            var box = new Box("a", 0, 0, 10, 10);
            root.Add(box);
            // Both flags are cleared first, so the asserts see only what the Pos change set.
            root.UpdateNeeded = false;
            box.UpdateNeeded = false;
            box.Pos = new Vector2(5, 5);
            Assert.True(root.UpdateNeeded);
            Assert.True(box.UpdateNeeded);
        }

        [Fact]
        public void Gestures_ShortTouchIsATap_MovedTouchDrags_FastReleaseFlicks()
        {
            // A ratio of 2 halves raw touch coordinates: (20, 20) becomes (10, 10), (30, 20)
            // becomes (15, 10).
            var input = new Input(new EngineContext { Ratio = new Vector2(2, 2) });
            var seen = new List<string>();
            input.All += g => seen.Add(g.Type + " " + g.Pos);
            // A 10-pixel move released after 100 ms still counts as a tap, with no Drag reported.
            input.Process(new TouchEvent { State = TouchState.Pressed, X = 20, Y = 20, Time = 0 });
            input.Process(new TouchEvent { State = TouchState.Moved, X = 30, Y = 20, Time = 50 });
            input.Process(new TouchEvent { State = TouchState.Released, X = 30, Y = 20, Time = 100 });
            Assert.Equal(new[] { "TouchDown (10, 10)", "TouchUp (15, 10)", "Tap (15, 10)" }, seen);

            seen.Clear();
            // 100 raw pixels over 300 ms, released 100 ms later: a drag to (50, 0), with neither
            // tap nor flick.
            input.Process(new TouchEvent { State = TouchState.Pressed, X = 0, Y = 0, Time = 1000 });
            input.Process(new TouchEvent { State = TouchState.Moved, X = 100, Y = 0, Time = 1300 });
            input.Process(new TouchEvent { State = TouchState.Released, X = 100, Y = 0, Time = 1400 });
            Assert.Equal(new[] { "TouchDown (0, 0)", "Drag (50, 0)", "TouchUp (50, 0)" }, seen);

            seen.Clear();
            // 200 raw pixels in 50 ms, released 10 ms later: the last gesture is a flick at the
            // scaled release point (100, 0).
            input.Process(new TouchEvent { State = TouchState.Pressed, X = 0, Y = 0, Time = 2000 });
            input.Process(new TouchEvent { State = TouchState.Moved, X = 200, Y = 0, Time = 2050 });
            input.Process(new TouchEvent { State = TouchState.Released, X = 200, Y = 0, Time = 2060 });
            Assert.Equal("Flickr (100, 0)", seen.Last());
        }

        [Fact]
        public void Worker_RunsEachActionOnceItsDelayHasPassed()
        {
            var worker = new Worker();
            var ran = new List<string>();
            worker.Run(() => ran.Add("now"));
            // Delays accumulate across updates: the update of 0 runs only the undelayed action,
            // and the two of 60 pass 100, so "later" has run after them; the update of 500 runs
            // nothing again.
            worker.Run(() => ran.Add("later"), 100);
            worker.DoUpdate(0);
            Assert.Equal(new[] { "now" }, ran);
            worker.DoUpdate(60);
            worker.DoUpdate(60);
            Assert.Equal(new[] { "now", "later" }, ran);
            worker.DoUpdate(500);
            Assert.Equal(2, ran.Count);

            // A task that throws is not run again, and the one after it runs at the next update.
            worker.Run(() => throw new InvalidOperationException());
            worker.Run(() => ran.Add("good"));
            // DoUpdate lets the first action's exception out; "good" runs on the next update.
            Assert.Throws<InvalidOperationException>(() => worker.DoUpdate(0));
            worker.DoUpdate(0);
            Assert.Equal("good", ran.Last());
        }

        private class FakeFiles : IFileService
        {
            public readonly Dictionary<string, byte[]> Content = new Dictionary<string, byte[]>();
            /// <summary>
            /// Open turns backslashes into slashes so either separator finds the entry; Exists does
            /// not, and Files ignores its argument and lists every key.
            /// </summary>
            public Stream Open(string path) => new MemoryStream(Content[path.Replace('\\', '/')]);
            public bool Exists(string path) => Content.ContainsKey(path);
            public IList<string> Files(string path) => Content.Keys.ToList();
            public IList<string> Directories(string path) => new List<string>();
        }

        [Fact]
        public void TextureIndex_FindsPiecesInTheSceneThenTheSharedSheets()
        {
            var index = new MemoryStream();
            using (var w = new BinaryWriter(index))
            {
                // The index starts with the entry count; each entry is a length-prefixed group
                // name, four ints, a piece name and six more ints. The asserts read the piece's
                // first int as X, its third as W, its fifth as OrgW and the group's 256 as BigW.
                w.Write(2);
                foreach (var (group, piece, x) in new[] { ("menu", "Play.PNG", 10), ("share1", "icon.png", 20) })
                {
                    w.Write(group); w.Write(1); w.Write(256); w.Write(128); w.Write(0);
                    w.Write(piece); foreach (var v in new[] { x, 5, 30, 40, 32, 48 }) w.Write(v);
                }
            }
            var files = new FakeFiles();
            files.Content["Images/all.mm"] = index.ToArray();
            var context = new EngineContext { CurrentScene = "menu" };
            var locator = new TextureLocator(context, files);

            // "play" finds "Play.PNG", so lookup ignores case and extension, and the path is built
            // from the group name.
            var play = (SubTextureResourceInfo)locator.Locate("play");
            Assert.Equal(("Images/menu.mm.png", 10, 30, 32, 256), (play.Path.Replace('\\', '/'), play.X, play.W, play.OrgW, play.BigW));
            // "icon" sits in the share1 group and is found although the scene is "menu".
            Assert.Equal(20, ((SubTextureResourceInfo)locator.Locate("icon")).X);
            context.CurrentScene = "game";
            // With the scene set to "game" the menu group no longer counts, and a piece not found
            // throws ApplicationException.
            Assert.Throws<ApplicationException>(() => locator.Locate("play"));
        }

        [Fact]
        public void FontMetric_KeepsCapitalAboveLowerCaseHeight()
        {
            var font = new FontInfo("Fonts/default.ttf", 40);
            Assert.True(font.Metric.CapHeight > font.Metric.xHeight, font.Metric.ToString());
        }
    
        [Fact]
        public void Preferences_GetAndSetByRegisteredType()
        {
            var preferences = new EngineExample.ExamplePreferences();
            preferences.Init();
            preferences.Set("level", 3);
            preferences.Set("name", "Ada");
            preferences.Set("volume", 0.5f);
            // Level and name come back as set, but volume gives its default 1f although 0.5f was
            // set, as does "other", which was never set.
            Assert.Equal((3, "Ada", 1f, 7), (preferences.Get("level", 0), preferences.Get("name", ""), preferences.Get("volume", 1f), preferences.Get("other", 7)));
        }
    }
}
