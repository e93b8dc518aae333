using System;
using System.Diagnostics;
using Zero.Bus;
using Zero.Core.Kernel;
using Zero.Games.Engine.Components;

namespace Zero.Games.Engine
{
    /// <summary>
    /// Draws a frames-per-second overlay at the canvas origin every frame: it asks the root
    /// container to draw every frame while it is bound, and draws over the scenes there.
    /// </summary>
    class MonitorComponent : IEngineComponent
    {
        private readonly IKernel _kernel;
        private string _text = string.Empty;
        private IComponentContainer _root;
        private long _time;
        private int _frames;
        private int _fps;
        private IFont _font;
        private long _totalMem;
        private long _appMem;
        private long _appPeakMem;
        private DateTime _lastTime;

        public MonitorComponent(IKernel kernel) {
            _kernel = kernel;
        }

        public void Dispose() {            
        }

        public void Reload() {
        }

        public void Load() {
            IFontFactory fontFactory = _kernel.Get<IFontFactory>();
            _font = fontFactory.Create("arial", 28);
            _root = _kernel.Get<IComponentContainer>();
            _kernel.Get<IBus>().Subcribe("render.overlay", canvas => _font.Draw((ICanvas)canvas, Vector2.Zero, _text, Color.White));
            _lastTime = DateTime.Now;
        }

        public void DoUpdate(int ms) {
            _frames++;
            _time += ms;
            DateTime now = DateTime.Now;

            var time = (now - _lastTime).TotalMilliseconds;

            // Fps is recomputed about once a second from wall-clock time. For example, 50 frames
            // in 1250 ms gives 40.
            if (time >= 1000) {
                _fps = (int) (_frames * 1000.0f / time);

                // The memory counters are read and divided down to megabytes each time a second passes.
                _totalMem = GC.GetTotalMemory(false);
                using (Process process = Process.GetCurrentProcess()) {
                    _appMem = process.WorkingSet64;
                    _appPeakMem = process.PeakWorkingSet64;
                }
                _totalMem /= 1024 * 1024;
                _appMem /= 1024 * 1024;
                _appPeakMem /= 1024 * 1024;
                _frames = 0;
                _time = 0;
                _lastTime = now;
            }

            _text = string.Format("Fps: {0}, Mem: {1}, AppMem: {2}, AppPeakMem: {3}", _fps, _totalMem, _appMem, _appPeakMem);
            _root.Redraw();
        }
    }
}
