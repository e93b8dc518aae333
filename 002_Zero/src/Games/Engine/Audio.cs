/*
 * Declares a media player that plays a named media with a loop count defaulting to 1, and exposes
 * an integer volume.
 */
#pragma warning disable
namespace Zero.Games.Engine {
    using Android.Content;
    using Android.Content.Res;
    using Android.Media;

    public interface IMediaPlayer {
        void Play(string media, int loop = 1);
        int Volumn { get; set; }
    }
}
#pragma warning restore
