/*
 * Declares a sound worker that takes one playback at a time, and a base class that runs a
 * subclass's Prepare and Play on a thread pool. Prepare and Play are queued as separate tasks. A
 * failure in either, or a call to MaybeContinue, goes to Finish, which queues Clean and marks the
 * worker free again.
 */
using System;
using Zero.Core.Threading;

namespace Zero.Games.Engine
{
    interface IAudioPlayerWorker<T> : IDisposable
    {
        int Id { get; set; }
        int Volumn { get; set; }

        bool Free { get; }

        void Play(T data, int loop);
    }

    abstract class AbsPlayerWorker<T> : IAudioPlayerWorker<T> where T : IDisposable
    {
        private int _loop;
        private bool _playing;
        private int _volumn;
        private IThreadPool _threadPool;

        protected abstract void UpdateVolumn();
        protected abstract void Prepare(T data, int loop);
        protected abstract void Play();
        protected abstract void Clean();

        public int Volumn {
            get { return _volumn; }
            set {
                _volumn = value;
                UpdateVolumn();
            }
        }

        internal IThreadPool ThreadPool
        {
            get
            {
                // Resolved on first use through Platform.Kernel, which has to be set by then.
                if(_threadPool == null) _threadPool = Platform.Kernel.Get<IThreadPool>();
                return _threadPool;
            }
        }

        public int Id { get; set; }
        public bool Free { get { return !_playing; } }

        public void Play(T data, int loop)
        {
            if (_playing) {
                return ;
            }

            loop = 1;
            // _playing is set before any work is queued, so a second Play arriving in the meantime
            // sees the worker busy and returns.
            _playing = true;
            _loop = loop;
            ThreadPool.Queue(() => {
                try {
                    Prepare(data, loop);
                    Start();
                }
                catch (Exception) {
                    Finish();
                }
            });
        }

        protected bool Continue { get { return false; } }

        protected void MaybeContinue()
        {
            Finish();
        }

        private void Start()
        {
            // Each Start takes one from _loop and queues one Play; at zero it does nothing.
            if (_loop <= 0) return;
            
            _loop--;
            ThreadPool.Queue(()=> {
                try {
                    Play();
                }
                catch(Exception) {
                    Finish();
                }
            });
        }

        private void Finish()
        {
            ThreadPool.Queue(Clean);
            _loop = 0;
            _playing = false;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
