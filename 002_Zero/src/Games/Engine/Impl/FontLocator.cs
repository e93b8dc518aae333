
/*
 * Builds a font resource path from a font name, with a size suffix chosen from the engine's actual
 * horizontal resolution.
 */
namespace Zero.Games.Engine.Impl {
    internal class FontLocator : IFontLocator {

        private readonly EngineContext _context;

        public FontLocator(EngineContext context) {
            _context = context;
        }

        public ResourceInfo Locate(string name) {
            name = "fonts/" + name;
            // Widths above 960 match no band and keep size 0, so the path ends in -0.font.
            int size = 0;
            if (_context.ActualResolution.X <= 320f) {
                size = 8;
            } else if (_context.ActualResolution.X <= 480f) {
                size = 9;
            } else if (_context.ActualResolution.X <= 800f) {
                size = 15;
            } else if (_context.ActualResolution.X <= 960f) {
                size = 18;
            }
            // For example, name main at width 640 falls in the 800 band and gives
            // fonts/main-15.font.
            name = name + "-" + size + ".font";
            return new ResourceInfo (name);
        }
    }
}
