#pragma warning disable
namespace Zero.Games.Engine {
    using Android.Content;
    using Android.Content.Res;
    using Android.Media;

    public interface IMediaPlayer {
        /// <summary>
        /// Loop defaults to 1.
        /// </summary>
        void Play(string media, int loop = 1);
        int Volumn { get; set; }
    }

    /// <summary>
    /// Free tells whether the worker can take a new sound, so a pool of workers can be shared.
    /// </summary>
    interface IAudioPlayerWorker<T> {
        int Id {
            get;
            set;
        }

        bool Free {
            get;
        }

        int Volumn {
            get;
            set;
        }

        void Play(T sound, int loop);
    }
}
#pragma warning restore
