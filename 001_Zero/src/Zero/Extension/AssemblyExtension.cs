/*
 * Reads text embedded in an assembly, and finds folders and files by locating the assembly's name
 * inside the current working directory. GetManifestResourceContent turns a path-like name into a
 * resource name. GetAbsolutePath and GetFilePath cut the working directory just after the assembly
 * name and append a relative path, and GetFileContent builds on GetFilePath.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zero.Extension {
    public static class AssemblyExtension {
        public static string GetManifestResourceContent(this Assembly executingAssembly, string name) {
            if (string.IsNullOrWhiteSpace(name))
                throw new ZeroException("Manifest Resource name is empty.");
            // Resource names use dots where the source path had separators, so "Data/seed.sql"
            // becomes "Data.seed.sql" and matches a name such as "App.Data.seed.sql".
            if (name.Contains('/'))
                name = name.Replace('/', '.');
            if (name.Contains('\\'))
                name = name.Replace('\\', '.');
            // The first name that ends with the text wins, ignoring case, so "a.txt" would also
            // match "data.txt"; when nothing matches, First throws InvalidOperationException.
            var resName = executingAssembly.GetManifestResourceNames().First(s => s.EndsWith(name, System.StringComparison.CurrentCultureIgnoreCase));
            using (var st = executingAssembly.GetManifestResourceStream(resName)) {
                if (st == null)
                    throw new ZeroException("Could not load manifest resource stream. path : " + name);
                using (var reader = new StreamReader(st)) {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string GetAbsolutePath(this Assembly executingAssembly, string relativePath) {
            var path = Directory.GetCurrentDirectory();
            var name = executingAssembly.GetName().Name;
            // Only the first occurrence counts and pos must be above zero: a working directory of
            // /src/App/bin/Debug with name App gives pos 5 and the root /src/App.
            var pos = path.IndexOf(name, System.StringComparison.Ordinal);
            if (pos > 0) {
                // Leading separators are trimmed because Path.Combine would otherwise treat the
                // relative part as rooted and drop the project root.
                var dir = Path.Combine(path.Substring(0, pos + name.Length), relativePath.TrimStart('/', '\\'));
                if (Directory.Exists(dir)) return dir;
                else throw new ZeroException("Directory: " + dir + " not found.");
            }
            else throw new ZeroException("Executing Assembly : " + name + " not in Project Dir: " + path);
        }

        public static string GetFilePath(this Assembly executingAssembly, string relativeFilePath) {
            var path = Directory.GetCurrentDirectory();
            var name = executingAssembly.GetName().Name;
            var pos = path.IndexOf(name, System.StringComparison.Ordinal);
            if (pos > 0) {
                var dir = Path.Combine(path.Substring(0, pos + name.Length), relativeFilePath.TrimStart('/', '\\'));
                if (File.Exists(dir)) return dir;
                else throw new ZeroException("File: " + dir + " not found.");
            }
            else throw new ZeroException("Executing Assembly : " + name + " not in Project Dir: " + path);
        }

        public static string GetFileContent(this Assembly executingAssembly, string relativeFilePath) {
            var path = executingAssembly.GetFilePath(relativeFilePath);
            return File.ReadAllText(path);
        }
    }
}
