/*
 * Wraps a resource path with value equality, so instances holding equal paths compare and hash
 * alike.
 */
namespace Zero.Games.Engine.Impl {
    internal class ResourceInfo {
        public readonly string Path;

        public ResourceInfo (string path) {
            Path = path;
        }

        public override bool Equals(object obj) {
            var item = obj as ResourceInfo;

            if(item == null) {
                return false;
            }

            // Equality rests only on Path, matching GetHashCode.
            return Path.Equals(item.Path);
        }

        public override int GetHashCode() {
            return Path.GetHashCode();
        }
    }
}
