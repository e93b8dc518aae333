/*
 * Holds engine-wide constants; DrawCacheDuration is written as 1000 * 10, that is 10000.
 */
namespace Zero.Games.Engine {
    internal static class Policy {
        public const int DrawCacheDuration = 1000 * 10;
    }
}
