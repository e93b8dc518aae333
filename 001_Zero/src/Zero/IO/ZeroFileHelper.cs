/*
 * Moves, copies and saves files under cleaned names, optionally into year, quarter, month or day
 * subfolders, and prunes old files and empty folders. It also keeps a file-backed staging area for
 * messages whose handler fails. A Staging call runs the handler on the new message first; if that
 * throws, the message is written to a uniquely named file in the identity folder under the staging
 * root and the exception is rethrown. If the handler succeeds, the files already in that folder
 * are read back and handled one by one, and a file that fails on replay is moved to an error
 * folder under the same root, which ends the run. Staging folders are created under one shared
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zero.Extension;

namespace Zero.IO {
    public static class ZeroFileHelper {
        /// <summary>
        /// Shared UTF-8 encoding without a byte order mark, used by the SaveFile overloads that
        /// take no encoding.
        /// </summary>
        private static readonly Encoding ZeroUTF8Encoding;
        private static readonly string DefaultStagingPathName;
        private static readonly string stagingErrorPathName;
        private static readonly object directoryLock;

        static ZeroFileHelper() {
            // The literal is interned, so IsInterned returns that same text; this folder sits
            // under the working directory when no staging root is given.
            DefaultStagingPathName = string.IsInterned("staging_area");
            // Messages that fail on replay go to <root>/error/<identityPath>.
            stagingErrorPathName = string.IsInterned("error");
            // Lock for EnsureDirectoryExists; it only orders folder creation within this process.
            directoryLock = new object();
            ZeroUTF8Encoding = new UTF8Encoding(false);
        }

        /// <summary>
        /// 处理Dotnet Core/Csc 控制台执行的路径问题
        /// </summary>
        /// <returns></returns>
        public static string GetProcessPath() {
            // MainModule is disposed at the end of the block; a null module gives a null
            // directory, and then the method returns null.
            using (var currentModule = System.Diagnostics.Process.GetCurrentProcess().MainModule) {
                var dotNetPath = Path.GetDirectoryName(currentModule?.FileName);
                // When the app is started through the dotnet host, the main module is the host
                // itself, so its folder says nothing about the app and the working directory is
                // used instead.
                if (dotNetPath?.EndsWith("/dotnet", StringComparison.OrdinalIgnoreCase) == true ||
                    dotNetPath?.EndsWith("\\dotnet", StringComparison.OrdinalIgnoreCase) == true)
                    return Directory.GetCurrentDirectory();
                return dotNetPath;
            }
        }

        public static string GetProcessAssemblyName()
        {
            // Null when there is no managed entry assembly.
            return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
        }

        /// <summary>
        /// 根据源文件路径移动文件至目标目录
        /// </summary>
        /// <param name="sourceFilePath">源文件 (示例: D:/fem/log.txt)</param>
        /// <param name="targetDir">目标目录 (示例: F:/upload)</param>
        /// <param name="option">按年月日保存</param>
        public static string MoveFileToDateHierarchy(string sourceFilePath, string targetDir, DateHierarchyDirOption option = DateHierarchyDirOption.Day, bool keepSourceFile = false) {
            // A blank or missing source returns null instead of throwing.
            if (string.IsNullOrWhiteSpace(sourceFilePath))
                return null;
            if(!File.Exists(sourceFilePath))
                return null;
            var fileInfo = new FileInfo(sourceFilePath);
            var fileName = fileInfo.Name;
            // The date folder comes from the current time, not from the file's own times.
            var subDir = GetDateHierarchyDir(DateTime.Now, option);
            var targetPath = CheckAndReplacePath(Path.Combine(targetDir, subDir), '_');
            if (!Directory.Exists(targetPath))
                Directory.CreateDirectory(targetPath);
            fileName = CheckAndReplaceFilename(fileName, '_');
            var targetFilePath = Path.Combine(targetPath, fileName);
            // A copy replaces any existing target; a move first deletes an existing target because
            // File.Move refuses to overwrite one.
            if (keepSourceFile)
                File.Copy(sourceFilePath, targetFilePath, true);
            else {
                if (File.Exists(targetFilePath))
                    File.Delete(targetFilePath);
                File.Move(sourceFilePath, targetFilePath);
            }
            return targetFilePath;
        }

        /// <summary>
        /// 根据源文件路径，移动文件至目标目录
        /// </summary>
        /// <param name="sourceFilePath">源文件</param>
        /// <param name="targetDir">目标目录</param>
        public static string MoveFile(string sourceFilePath, string targetDir, bool keepSourceFile = false) {
            if (string.IsNullOrWhiteSpace(sourceFilePath))
                return null;
            if(!File.Exists(sourceFilePath))
                return null;

            // Path and name are cleaned separately because file names forbid more characters than
            // paths do, such as the directory separator.
            targetDir = CheckAndReplacePath(targetDir, '_');

            var fileName = Path.GetFileName(sourceFilePath);

            fileName = CheckAndReplaceFilename(fileName, '_');

            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            var targetFilePath = Path.Combine(targetDir, fileName);
            if (keepSourceFile)
                File.Copy(sourceFilePath, targetFilePath, true);
            else {
                if (File.Exists(targetFilePath))
                    File.Delete(targetFilePath);

                File.Move(sourceFilePath, targetFilePath);
            }
            return targetFilePath;
        }

        /// <summary>
        /// 保存文件到目标目录，如果不存在则自动创建
        /// </summary>
        /// <param name="contents"></param>
        /// <param name="targetDir"></param>
        /// <param name="fileName"></param>
        /// <param name="option">按年月日保存</param>
        public static string SaveFileByDateHierarchy(string contents, string targetDir, string fileName, DateHierarchyDirOption option = DateHierarchyDirOption.Day) {
            // Same encoding as the shared one, without a byte order mark.
            return SaveFileByDateHierarchy(contents, targetDir, fileName, new UTF8Encoding(false), option);
        }

        /// <summary>
        /// 保存文件到目标目录，如果不存在则自动创建
        /// </summary>
        /// <param name="contents"></param>
        /// <param name="targetDir"></param>
        /// <param name="fileName"></param>
        /// <param name="option">按年月日保存</param>
        /// <param name="encoding">编码</param>
        public static string SaveFileByDateHierarchy(string contents, string targetDir, string fileName, Encoding encoding, DateHierarchyDirOption option = DateHierarchyDirOption.Day) {
            // A blank folder or name returns null; saving always overwrites, so a same-named file
            // in the same date folder is replaced.
            if (string.IsNullOrWhiteSpace(targetDir))
                return null;
            if (string.IsNullOrWhiteSpace(fileName))
                return null;

            var subDir = GetDateHierarchyDir(DateTime.Now, option);
            var targetPath = Path.Combine(targetDir, subDir);
            return SaveFile( contents, targetPath, fileName, encoding, overwrite: true);
        }

        /// <summary>
        /// 保存文件到目标目录，如果不存在则自动创建
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="targetDir"></param>
        /// <param name="fileName"></param>
        /// <param name="option">按年月日保存</param>
        public static string SaveFileByDateHierarchy(Stream stream, string targetDir, string fileName, DateHierarchyDirOption option = DateHierarchyDirOption.Day) {
            if (string.IsNullOrWhiteSpace(targetDir))
                return null;
            if (string.IsNullOrWhiteSpace(fileName))
                return null;
            var subDir = GetDateHierarchyDir(DateTime.Now, option);
            var targetPath = Path.Combine(targetDir, subDir);
            // The stream overload of SaveFile truncates any existing file.
            return SaveFile( stream, targetPath, fileName);
        }

        public static string CheckAndReplacePath(string path, char replaceChar = '_') {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            // The invalid list is only walked when at least one such character occurs, and each
            // one becomes replaceChar.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                foreach (var invalidChar in Path.GetInvalidPathChars())
                    path = path.Replace(invalidChar, replaceChar);
            return path;
        }

        private static string GetDateHierarchyDir(DateTime dt, DateHierarchyDirOption option = DateHierarchyDirOption.Day) {
            switch (option) {
                case DateHierarchyDirOption.Year:
                    // Path.Combine with one part returns it unchanged, so Year gives only the year
                    // folder.
                    return Path.Combine(Convert.ToString(dt.Year));
                case DateHierarchyDirOption.Quarter:
                    return Path.Combine(Convert.ToString(dt.Year), $"{dt.Year}-Q{dt.GetQuarter()}");
                case DateHierarchyDirOption.Month:
                    return Path.Combine(Convert.ToString(dt.Year), $"{dt.Year}-{dt.Month.ToString().PadLeft(2, '0')}");
                case DateHierarchyDirOption.Day:
                    // The month is padded to two digits but the day is not: the fifth of March in
                    // year Y becomes Y/Y-03/Y-03-5.
                    return Path.Combine(Convert.ToString(dt.Year), $"{dt.Year}-{dt.Month.ToString().PadLeft(2, '0')}", $"{dt.Year}-{dt.Month.ToString().PadLeft(2, '0')}-{dt.Day}");
                default:
                    // Reached only for a value outside the four named options.
                    throw new ArgumentOutOfRangeException(nameof(option), option, null);
            }
        }

        public static string CheckAndReplaceFilename(string fileName, char replaceChar = '_') {
            if (string.IsNullOrWhiteSpace(fileName))
                return null;
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                    fileName = fileName.Replace(invalidChar, replaceChar);
            return fileName;
        }

        public static string SaveFile(string contents, string filepath, bool overwrite = true) {
            var path = Path.GetDirectoryName(filepath);
            var fileName = Path.GetFileName(filepath);
            // Splits a full file path into its folder and name, then writes with the shared
            // encoding.
            return SaveFile(contents, path, fileName, ZeroUTF8Encoding, overwrite);
        }

        public static string SaveFile(string contents, string path, string fileName, bool overwrite = true) {
            return SaveFile(contents, path, fileName, ZeroUTF8Encoding, overwrite);
        }

        public static string SaveFile(string contents, string path, string fileName, Encoding encoding, bool overwrite = true) {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            path = CheckAndReplacePath(path, '_');
            fileName = CheckAndReplaceFilename(fileName, '_');
            // Trailing NUL characters are stripped; contents must not be null, since TrimEnd is
            // called on it.
            contents = contents.TrimEnd(new[] { '\0' });
            var targetFilePath = Path.Combine(path, fileName);
            // Without overwrite, an existing file keeps its name and the text goes to a sibling:
            // log.txt at 14:03:07.250 becomes log.txt_140307_250.txt.
            if (!overwrite)
                if (File.Exists(targetFilePath)) {
                    var ex = Path.GetExtension(targetFilePath);
                    targetFilePath = $"{targetFilePath}_{DateTime.Now:HHmmss_fff}{ex}";
                }
            // WriteAllText replaces an existing file, which the overwrite = true case relies on.
            File.WriteAllText(targetFilePath, contents, encoding);
            return targetFilePath;
        }

        public static string SaveFile(Stream contents, string path, string fileName) {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            path = CheckAndReplacePath(path, '_');
            fileName = CheckAndReplaceFilename(fileName, '_');
            var targetFilePath = Path.Combine(path, fileName);
            // Rewinds so the whole stream is copied even after it was read; a stream that cannot
            // seek throws here.
            contents.Seek(0, SeekOrigin.Begin);
            // File.Create truncates an existing file before the copy.
            using (var fs = File.Create(targetFilePath)) {
                contents.CopyTo(fs);
                return targetFilePath;
            }
        }

        public static bool IsFullPath(string path) {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            try {
                // A path counts as full only if normalising it changes nothing apart from case, so
                // relative paths and paths with .. segments give false; paths that GetFullPath
                // rejects are caught and also give false.
                return path.Equals(Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// 删除时间暗号当前>x天的文件
        /// 如果文件夹为空，顺带删除空文件夹
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="days"></param>
        public static List<string> DeleteOldFiles(string rootDir, int days) {
            // The cut-off is now minus days: with 7, a file is deleted only if both its creation
            // time and its last write time are more than 7 days old; with 0, anything older than
            // now qualifies.
            var baseTime = DateTime.Now.AddDays(-days);
            var deletedFiles = new List<string>();
            if (Directory.Exists(rootDir)) {
                // The whole tree is listed once up front; only entries that are files are handled
                // here, and folders are left to KillEmptyFolder.
                var allFileSystemEntries = Directory.GetFileSystemEntries(rootDir, "*", SearchOption.AllDirectories);
                foreach (var src in allFileSystemEntries) {
                    if (File.Exists(src)) {
                        var fileInfo = new FileInfo(src);
                        if (fileInfo.CreationTime >= baseTime)
                            continue;
                        if (fileInfo.LastWriteTime >= baseTime)
                            continue;
                        File.Delete(src);
                        deletedFiles.Add(src);
                    }
                }
                // Removes subfolders that are now empty; rootDir itself is kept.
                KillEmptyFolder(rootDir);
            }
            return deletedFiles;
        }

        /// <summary>
        /// 备份时间暗号当前>x天的文件至目标目录
        /// 如果文件夹为空，顺带删除空文件夹
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="days"></param>
        /// <param name="targetDir"></param>
        /// <param name="option" ></param>
        public static string[] BackupOldFiles(string rootDir, int days, string targetDir, DateHierarchyDirOption option) {
            var currentTime = DateTime.Now;
            var deletedFiles = new List<string>();
            if (Directory.Exists(rootDir)) {
                var allFileSystemEntries = Directory.GetFileSystemEntries(rootDir, "*", SearchOption.AllDirectories);
                foreach (var src in allFileSystemEntries) {
                    if (File.Exists(src)) {
                        var fileInfo = new FileInfo(src);
                        // Only the last write time decides age here, and it also chooses the date
                        // folder in the backup tree.
                        var baseTime = currentTime.AddDays(-days);
                        if (fileInfo.LastWriteTime >= baseTime)
                            continue;
                        var subDir = GetDateHierarchyDir(fileInfo.LastWriteTime, option);
                        var targetPath = Path.Combine(targetDir, subDir);
                        // MoveFile cleans the names and replaces any file of the same name already
                        // in that date folder, so same-named files from different subfolders that
                        // share a date folder replace each other.
                        MoveFile(src, targetPath);
                        // The list holds the source paths of the moved files.
                        deletedFiles.Add(src);
                    }
                }
                KillEmptyFolder(rootDir);
            }
            return deletedFiles.ToArray();
        }

        /// <summary>
        /// 递归杀死空文件夹
        /// </summary>
        /// <param name="dir"></param>
        public static void KillEmptyFolder(string dir) {
            if (Directory.Exists(dir)) {
                // The listing is taken before any deletion, so entries inside a folder that was
                // already removed are skipped by the Exists check below.
                var allFileSystemEntries = Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories);
                foreach (var src in allFileSystemEntries) {
                    if (File.Exists(src)) continue;
                    if (!Directory.Exists(src)) continue;
                    // A folder with no files at any depth is deleted together with its empty
                    // subfolders; otherwise the method recurses into it. The starting folder is
                    // never deleted.
                    if (Directory.GetFiles(src, "*", SearchOption.AllDirectories).Length == 0) Directory.Delete(src, true);
                    else KillEmptyFolder(src);
                }
            }
        }

        private static string GetOrCreateFullPath(string stagingRootPath, string identityPathName) {
            // A null or blank root means the working directory.
            if (string.IsNullOrWhiteSpace(stagingRootPath)) stagingRootPath = Directory.GetCurrentDirectory();
            var path = Path.Combine(stagingRootPath, identityPathName);
            EnsureDirectoryExists(path);
            return path;
        }

        private static void EnsureDirectoryExists(string path) {
            // Double-checked: the fast path skips the lock when the folder already exists, and the
            // check is repeated inside the lock.
            if (Directory.Exists(path)) return;
            lock (directoryLock) {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// 从暗号目录里面处理数据，一般用途为获取失败的缓存数据
        /// </summary>
        /// <param name="identityPath"></param>
        /// <param name="messages"></param>
        /// <param name="messageHandle"></param>
        public static void Staging(string identityPath, Dictionary<object, string> messages, Action<Dictionary<object, string>> messageHandle) {
            // The default root is <working directory>/staging_area, so messages land in
            // staging_area/<identityPath>.
            Staging<string>(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath, messages, messageHandle);
        }

        public static void Staging(string stagingRootPath, string identityPath, Dictionary<object, string> messages, Action<Dictionary<object, string>> messageHandle) {
            Staging<string>(stagingRootPath, identityPath, messages, messageHandle);
        }

        public static void Staging<TMessage>(string stagingRootPath, string identityPath, Dictionary<object, TMessage> messages, Action<Dictionary<object, TMessage>> messageHandle) {
            ZeroCheck.NotNull(messageHandle, nameof(messageHandle));

            var stagingPath = GetOrCreateFullPath(stagingRootPath, identityPath);

            // The new batch is handled before any backlog; if it fails, it is saved as JSON and
            // the exception is rethrown, so older files wait for a later successful call.
            try {
                messageHandle(messages);
            }
            catch (Exception) {
                File.WriteAllText(Path.Combine(stagingPath, GetRandomFileName()), SerializerHelper.JsonSerialize(messages, ZeroSerializeOption.Default));
                throw;
            }

            var files = Directory.GetFiles(stagingPath);
            if (files.Length == 0)
                return;

            // Each file is handled and then deleted; a file whose JSON deserialises to null is
            // kept and tried again on the next call.
            foreach (var file in files) {
                try {
                    var content = File.ReadAllText(file);
                    var message = SerializerHelper.JsonDeserialize<Dictionary<object, TMessage>>(content, ZeroDeserializeOption.Default);
                    if (message != null) {
                        messageHandle(message);
                        File.Delete(file);
                    }
                }
                catch (Exception ex) {
                    // The failing file moves to <root>/error/<identityPath>, replacing any
                    // same-named file there, and the wrapped exception stops the loop, which
                    // leaves later files for the next call.
                    var errorFolderPath = GetOrCreateFullPath(stagingRootPath, Path.Combine(stagingErrorPathName, identityPath));
                    var errorFilePath = Path.Combine(errorFolderPath, Path.GetFileName(file));
                    MoveFileWithOverwrite(file, errorFilePath);
                    throw new Exception("Handle staging file: " + file + ", ex=>" + ex.Message, ex);
                }
            }
        }

        public static void Staging<TMessage>(string identityPath, TMessage message, Action<TMessage> messageHandle) where TMessage : class {
            // Uses staging_area under the working directory as the root.
            Staging(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath, message, messageHandle);
        }

        /// <summary>
        /// Name made from the time to the hundred-thousandth of a second and a new Guid, so two
        /// saves within the same tick get names of their own.
        /// </summary>
        private static string GetRandomFileName() {
            return $"{DateTime.Now:yyyyMMdd_HHmmss_fffff}_{Guid.NewGuid():N}.txt";
        }

        public static void Staging<TMessage>(string stagingRootPath, string identityPath, TMessage message, Action<TMessage> messageHandle) where TMessage : class {
            ZeroCheck.NotNull(messageHandle, nameof(messageHandle));

            var stagingPath = GetOrCreateFullPath(stagingRootPath, identityPath);

            try {
                // Same order as the dictionary overload; strings are staged as raw text and other
                // types as JSON.
                messageHandle(message);
            }
            catch (Exception) {
                SaveFailedMessages(stagingPath, message);
                throw;
            }

            var files = Directory.GetFiles(stagingPath);
            if (files.Length == 0)
                return;
            foreach (var file in files) {
                try {
                    var content = File.ReadAllText(file);
                    // A string comes back as the raw file text and any other type from JSON; a
                    // null result leaves the file in place.
                    var data = ReadStagedMessage<TMessage>(content);
                    if (data != null) {
                        messageHandle(data);
                        File.Delete(file);
                    }
                }
                catch (Exception ex) {
                    var errorFolderPath = GetOrCreateFullPath(stagingRootPath, Path.Combine(stagingErrorPathName, identityPath));
                    var errorFilePath = Path.Combine(errorFolderPath, Path.GetFileName(file));
                    MoveFileWithOverwrite(file, errorFilePath);
                    throw new Exception($"Handle staging file: {file}, ex=>{ex.Message}", ex);
                }
            }
        }

        public static void Staging(string identityPath, Dictionary<object, string> messages) {
            // Only writes the batch to a new file under staging_area/<identityPath>; no handler
            // runs and no backlog is replayed.
            SaveFailedMessages(GetOrCreateFullPath(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath), messages);
        }

        public static void Staging<TMessage>(string identityPath, TMessage message) {
            Staging(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath, message);
        }

        public static void Staging<TMessage>(string stagingRootPath
            , string identityPath
            , TMessage message) {
            // Writes without handling anything: a string goes to the file as text and other values
            // as JSON.
            SaveFailedMessages(GetOrCreateFullPath(stagingRootPath, identityPath), message);
        }

        public static async Task StagingAsync(string identityPath, Dictionary<object, string> messages, Func<Dictionary<object, string>, Task> messageHandle) {
            await StagingAsync<string>(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath, messages, messageHandle);
        }

        public static async Task StagingAsync(string stagingRootPath, string identityPath, Dictionary<object, string> messages, Func<Dictionary<object, string>, Task> messageHandle) {
            await StagingAsync<string>(stagingRootPath, identityPath, messages, messageHandle);
        }

        private static void SaveFailedMessages<TMessage>(string stagingPath, Dictionary<object, TMessage> messages) {
            // Each call makes a new file, so repeated failures pile up as separate files and are
            // never merged.
            File.WriteAllText(Path.Combine(stagingPath, GetRandomFileName()), SerializerHelper.JsonSerialize(messages, ZeroSerializeOption.Default));
        }

        public static async Task StagingAsync<TMessage>(string stagingRootPath, string identityPath, Dictionary<object, TMessage> messages, Func<Dictionary<object, TMessage>, Task> messageHandle) {
            var stagingPath = GetOrCreateFullPath(stagingRootPath, identityPath);
            // Without a handler the batch is only saved, and the call returns normally.
            if (messageHandle == null) {
                SaveFailedMessages(stagingPath, messages);
                return;
            }

            try {
                await messageHandle(messages);
            }
            catch (Exception) {
                SaveFailedMessages(stagingPath, messages);
                throw;
            }

            // Replay only happens after the new batch was handled without an exception.
            await ProcessStagingFilesAsync(stagingPath, messageHandle, stagingRootPath, identityPath);
        }

        public static async Task StagingAsync<TMessage>(string identityPath, TMessage message, Func<TMessage, Task> messageHandle) where TMessage : class {
            await StagingAsync(GetOrCreateFullPath(null, DefaultStagingPathName), identityPath, message, messageHandle);
        }

        public static async Task StagingAsync<TMessage>(string stagingRootPath, string identityPath, TMessage message, Func<TMessage, Task> messageHandle) where TMessage : class {
            ZeroCheck.NotNull(messageHandle, nameof(messageHandle));

            var stagingPath = GetOrCreateFullPath(stagingRootPath, identityPath);
            if (messageHandle == null) {
                SaveFailedMessages(stagingPath, message);
                return;
            }

            try {
                await messageHandle(message);
            }
            catch (Exception) {
                SaveFailedMessages(stagingPath, message);
                throw;
            }

            // ReadStagedMessage lets string messages come back as raw text and reads everything
            // else from JSON.
            await ProcessStagingFilesCoreAsync(
                stagingPath,
                ReadStagedMessage<TMessage>,
                messageHandle,
                stagingRootPath,
                identityPath
            );
        }

        /// <summary>
        /// Reads back a file written by SaveFailedMessages: a string as it is, anything else from JSON.
        /// </summary>
        private static TMessage ReadStagedMessage<TMessage>(string content) where TMessage : class {
            return typeof(TMessage) == typeof(string)
                ? content as TMessage
                : SerializerHelper.JsonDeserialize<TMessage>(content, ZeroDeserializeOption.Default);
        }

        private static void SaveFailedMessages<TMessage>(string stagingPath, TMessage message) {
            string ret;
            // Strings are written as they are, everything else as JSON, matching ReadStagedMessage.
            if (message is string reason)
                ret = reason;
            else
                ret = SerializerHelper.JsonSerialize(message, ZeroSerializeOption.Default);

            var fileName = Path.Combine(stagingPath, GetRandomFileName());
            File.WriteAllText(fileName, ret);
        }


        private static async Task ProcessStagingFilesAsync<TMessage>(
            string stagingPath,
            Func<Dictionary<object, TMessage>, Task> messageHandle,
            string stagingRootPath,
            string identityPath) {
            // Dictionary batches are always stored as JSON, so replay deserialises the whole
            // dictionary.
            await ProcessStagingFilesCoreAsync(
                stagingPath,
                fileContent => SerializerHelper.JsonDeserialize<Dictionary<object, TMessage>>(fileContent, ZeroDeserializeOption.Default),
                messageHandle,
                stagingRootPath,
                identityPath
            );
        }

        private static async Task ProcessStagingFilesCoreAsync<TMessage>(
            string stagingPath,
            Func<string, TMessage> deserializer,
            Func<TMessage, Task> messageHandle,
            string stagingRootPath,
            string identityPath) {
            ZeroCheck.NotNull(messageHandle, nameof(messageHandle));

            // Files are enumerated lazily, while each handled file is deleted during the loop.
            var files = Directory.EnumerateFiles(stagingPath);

            foreach (var file in files) {
                try {
                    var content = File.ReadAllText(file);
                    var message = deserializer(content);
                    // A null result leaves the file in place for the next run.
                    if (message == null)
                        continue;

                    // Deletion follows the await, so a file is removed only after its handler
                    // completed without throwing.
                    await messageHandle(message);
                    File.Delete(file);
                }
                catch (Exception ex) {
                    // Same error layout as the synchronous path, and the wrapped exception ends
                    // the replay.
                    var errorPath = GetOrCreateFullPath(stagingRootPath, Path.Combine(stagingErrorPathName, identityPath));
                    var errorFile = Path.Combine(errorPath, Path.GetFileName(file));
                    MoveFileWithOverwrite(file, errorFile);
                    throw new Exception($"Handle staging file: {file} failed, ex=>{ex.Message}", ex);
                }
            }
        }

        /// <summary>
        ///     移动文件到指定路径，如果目标文件存在则覆盖
        /// </summary>
        /// <param name="sourcePath">移动源文件完整路径</param>
        /// <param name="destinationPath">目标文件完整路径</param>
        private static void MoveFileWithOverwrite(string sourcePath, string destinationPath) {
            // File.Move does not overwrite, so an existing destination is deleted first.
            if (File.Exists(destinationPath)) File.Delete(destinationPath);
            File.Move(sourcePath, destinationPath);
        }
    }
}
