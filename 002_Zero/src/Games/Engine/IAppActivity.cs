/*
 * Declares platform actions the game asks the host activity for: app store, settings screens,
 * email and Facebook posts.
 */
namespace Zero.Games.Engine {
    using Android.Content;
    using Android.Graphics;

    public interface IAppActivity {
        void OpenAppStore();

        void OpenSetting(SystemSetting setting);

        bool SendEmail(string subject, string content);

        bool PostFacebook(string text, string link);
    }
}
