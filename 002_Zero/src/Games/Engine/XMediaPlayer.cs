using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Media;

namespace Zero.Games.Engine
{
    /// <summary>
    /// Music player using Android MediaPlayer, one instance per song name.
    /// </summary>
    class XMediaPlayer : IMediaPlayer
    {
        IDictionary<string, MediaPlayer> _songs = new Dictionary<string, MediaPlayer>();

        public void Play(string media, int loop = 1)
        {
            try {
                MediaPlayer player;
                // A new player is created for a song that is not in the dictionary, and kept there.
                if (!_songs.TryGetValue(media, out player)) _songs[media] = player = TryAdd(media);

                if (player == null)
                {
                    Android.Util.Log.Info("MediaPlayer", "Song not found " + media);
                    return;
                }

                // A song already playing is stopped and prepared again before Start is called again.
                if (player.IsPlaying)
                {
                    player.Stop();
                    player.Prepare();
                }

                player.Start();
            }
            catch (Exception e)
            {
                Android.Util.Log.Info("MediaPlayer", "Unable to play song {0}, Exception {1}", media, e.Message);
            }
        }

        MediaPlayer TryAdd(string media)
        {
            MediaPlayer player = new MediaPlayer();
            player.Completion += OnCompleted;

            Android.Content.Res.AssetFileDescriptor fd;
            if (!TryLoad(media, out fd)) return null;
            player.Reset();
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            player.Prepare();

            return player;
        }

        /// <summary>
        /// A player is released when it completes and leaves the dictionary, so the next Play of
        /// its song makes a new one.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            try {
                var player = (MediaPlayer) sender;
                player.Release();
                foreach (var song in _songs.Where(s => s.Value == player).ToList())
                    _songs.Remove(song.Key);
            }
            catch(Exception ex){
                Android.Util.Log.Info("MediaPlayer", "Unable to release song Exception {0}", ex.Message);
            }
        }

        protected bool TryLoad(string media, out Android.Content.Res.AssetFileDescriptor fd)
        {   
            AssetManager asset = Platform.Activity.Assets;

            // Media names map to "Audio/<name>.mp3" in the assets. A missing asset throws from
            // OpenFd rather than returning false.
            string path = "Audio/" + media + ".mp3";
            fd = asset.OpenFd(path);
            return true;
        }


        public int Volumn { get; set; }
    }

    
}
