/*
 * Creates glyph fonts loaded from Fonts/<lowercased name>.ttf and caches one per name and size;
 * all of them share a single 512 by 1024 font texture made on first use.
 */
using System;
using System.Collections.Concurrent;
using Zero.Games.Engine.Impl;

namespace Zero.Games.Engine {
    class FontFactory : IFontFactory {
        private readonly EngineContext _context;
        private ConcurrentDictionary<FontIdentify, IFont> _map = new ConcurrentDictionary<FontIdentify, IFont>();
        private IFontTexture _tex;

        public FontFactory(EngineContext context) {
            _context = context;
        }

        public IFont Create(string name, int size = 28) {
            var fontId = new FontIdentify { Name = name, Size = size};
            // The key keeps the name's original case, so "Arial" and "arial" get separate cache
            // entries for the same file.
            return _map.GetOrAdd(fontId, fontId1 => CreateFont(fontId1.Name, fontId1.Size, 1024, 256));
        }

        IFont CreateFont(string name, int size = 28, int width = 1024, int height = 256, bool bold = false) {
            name = name.ToLower();
            if (_tex == null)
                _tex = new FontTexture(512, 1024);
            var font = new GlyphFont(_tex, "Fonts/"+name+".ttf", size);
            return font;
        }

        class FontIdentify {
            public string Name;
            public int Size;

            public override bool Equals(object obj) {
                var other = obj as FontIdentify;
                return other != null && other.Name == Name && other.Size == Size;
            }

            public override int GetHashCode() {
                // Equal names and sizes give equal hashes; a null name counts as 0.
                return (Name == null ? 0 : Name.GetHashCode()) ^ Size;
            }
        }
    }
}
