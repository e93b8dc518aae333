/*
 * Plays MP3 assets through pooled Android MediaPlayer workers that the base class creates by id.
 * TryLoad opens "Audio/<name>.mp3" from the activity's assets. Each worker stops and resets its
 * player, feeds it the descriptor and prepares it asynchronously. When preparation completes,
 * playback starts. When playback completes, a fresh player is swapped in on the thread pool and
 * the stored volume is applied again.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Android.Content.Res;
using Android.Media;
using Android.Util;

using Zero.Core.Threading;

#endregion

namespace Zero.Games.Engine
{
    
    class AndroidMediaPlayer : AbsMediaPlayer<AssetFileDescriptor>
    {

        protected override IAudioPlayerWorker<AssetFileDescriptor> CreateWorker(int id)
        {
            return new Player() { Id = id };
        }

        protected override bool TryLoad(string media, out AssetFileDescriptor fd)
        {
            var assets = Platform.Activity.Assets;
            // Media names are bare asset names: "intro" becomes "Audio/intro.mp3".
            var name = "Audio/" + media + ".mp3";
            try
            {
                fd = assets.OpenFd(name);
                return true;
            }
            catch (Exception)
            {
                // Any exception from OpenFd is treated as a missing file: fd is set to null, the
                // name is logged and false is returned.
                fd = null;
                Log.Error("MediaPlayer", "File {0} not exist", name);
                return false;
            }
        }

        #region " Private Classes "

        class Player : IAudioPlayerWorker<AssetFileDescriptor>
        {
            private MediaPlayer _p = null;
            private int _volumn;
            private IThreadPool _threadPool;

            public Player()
            {
                _p = NewPlayer();
            }

            private MediaPlayer NewPlayer()
            {
                var p = new MediaPlayer();
                p.Prepared += OnPrepared;
                p.Completion += OnCompleted;
                return p;
            }

            /// <summary>
            /// Raised from the player's completion callback. The release and replacement run as
            /// queued work on the injected thread pool.
            /// </summary>
            private void OnCompleted(object sender, EventArgs e)
            {
                ThreadPool.Queue(() =>
                {
                    _p.Release();
                    //播放完成后，释放MediaPlayer; a new one takes its place in the pool
                    _p = NewPlayer();
                    // The replacement player starts at its own default volume, so the stored 0–100
                    // value is pushed to it again through the setter.
                    Volumn = _volumn;
                });
            }

            private void OnPrepared(object sender, EventArgs e)
            {
                try
                {
                    _p.Start();
                }
                catch(Exception ex)
                {
                    Log.Info("MediaPlayer", "MediaPlayer {0} Exception {1} while playing", Id, ex.Message);
                }
            }

            public void Dispose()
            {
                if (_p != null)
                    _p.Dispose();
            }

            public int Id { get; set; }
            public bool Free
            {
                get { return !_p.IsPlaying; }
            }

            public int Volumn
            {
                get { return _volumn; }
                set
                {
                    _volumn = value;
                    // Maps the 0–100 scale onto MediaPlayer's 0–1 gain for both channels, e.g. 50
                    // becomes 0.5f.
                    float vol = value * 1.0f / 100.0f;
                    _p.SetVolume(vol, vol);
                }
            }

            public void Play(AssetFileDescriptor afd, int loop)
            {
                // A busy player is stopped first. Reset then returns it to the idle state that
                // SetDataSource requires. Failures here are only logged, and nothing plays.
                if (!Free)
                    _p.Stop();
                try
                {
                    _p.Reset();
                    _p.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                    // Playback does not start here. OnPrepared starts it once asynchronous
                    // preparation finishes.
                    _p.PrepareAsync();
                }
                catch (Exception ex)
                {
                    Log.Info("MediaPlayer", "MediaPlayer {0} Exception {1} while Prepare for playing", Id, ex.Message);
                }
            }

            #region " Injected Services "

            internal IThreadPool ThreadPool
            {
                get
                {
                    // Resolved from the platform kernel on first access and cached for later
                    // calls.
                    if(_threadPool == null)
                       _threadPool = Platform.Kernel.Get<IThreadPool>();
                    return _threadPool;
                }
            }

            #endregion


        } 
        
        #endregion
        
    }
}
