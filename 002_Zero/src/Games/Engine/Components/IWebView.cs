/*
 * Declares an embedded web view that loads a URL, optionally in the background or with a callback
 * receiving the view, and reports its title, URL, user agent and whether it is showing.
 */
#pragma warning disable

namespace Zero.Games.Engine.Components {
    using System;
    using Android.Content;

    public interface IWebView {
        string Title {
            get;
        }

        string Url {
            get;
        }

        void Load(string url, bool loadBackground = false);

        void Load(string url, Action<IWebView> action, bool loadBackground = false);

        void Hide();

        bool Showing {
            get;
        }

        string UserAgent {
            get;
        }
    }
}
#pragma warning restore
