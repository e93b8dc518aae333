/*
 * Declares resource loading. Resources are disposable and reloadable; managers load them by name
 * or stream with synchronous variants, and LoadAll returns a sequence of ints. The file service
 * opens and lists paths, the texture manager also builds textures from bitmaps or URLs and reports
 * memory used, and the avatar loader is initialised with sizes and a cache time in minutes. The
 * Impl namespace adds locators mapping names to ResourceInfo.
 */
namespace Zero.Games.Engine {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Android.Graphics;

    public interface IResource : IDisposable {
        bool Loaded { get; set; }

        void Reload();
    }

    public interface IResourceManager<T> where T : IResource {
        T Load(string name);

        T LoadSync(Stream stream);
        T LoadSync(string name);

        IEnumerable<int> LoadAll();

        void Invalid();
    }

    public interface IFileService {
        Stream Open(string path);

        bool Exists(string path);

        IList<string> Files(string path);

        IList<string> Directories(string path);
    }

    public interface ITextureManager {
        Texture LoadSync(Bitmap bitmap);

        void LoadSync(Texture texture, Bitmap bitmap);

        Texture Load(string name);

        /// <summary>
        /// Follows the Try pattern: the bool result says whether texture was set.
        /// </summary>
        bool TryLoadUrl(string url, out Texture texture);

        Texture LoadSync(Stream stream);

        Texture LoadSync(string name);

        IEnumerable<int> LoadAll();

        void Invalid();

        int MemoryUsed {
            get;
        }
    }

    public interface IAvatarLoader {
        Texture Load(string url);

        void Save();

        /// <summary>
        /// cacheInMinute defaults to 5.
        /// </summary>
        void Init(int width, int height, int avatarWidth, int avatarHeight, int cacheInMinute = 5, string mask = "");
    }

    /// <summary>
    /// A second IResourceLocator exists in Zero.Games.Engine.Impl returning ResourceInfo; this one
    /// returns a Stream, and only the namespace tells them apart.
    /// </summary>
    interface IResourceLocator {
        Stream Open<T>(string name) where T : IResource;
    }
}

namespace Zero.Games.Engine.Impl {
    using System;
    using System.Collections.Generic;

    interface IFontTexture : IDisposable {
        IList<Texture> Get(GlyphPainter paint, string c);
        event Action OnReset;
    }

    interface IResourceRepository {
        ResourceInfo Locate<T>(string name) where T : IResource;
    }

    interface IResourceLocator {
        ResourceInfo Locate(string name);
    }
}
