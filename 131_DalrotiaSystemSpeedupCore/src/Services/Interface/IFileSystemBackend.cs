/*
 * Puts file system access behind one interface: text read and write, existence checks, copy, move
 * and delete, directory creation and listing, shortcut resolution, sizes, attributes and publisher
 * lookup. DeleteFile and DeleteDirectory return nothing, while WriteAllText, CopyFile, MoveFile
 * and ForceDirectories return success flags.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileSystemBackend
    {
        bool WriteAllText(string path, string contents);
        string ReadAllText(string path);
        bool FileExists(string path);
        bool FileExistsEnv(string path, bool checkRedir);

        void DeleteFile(string path);

        /// <summary>
        /// By default CopyFile overwrites but MoveFile does not, so a move that should replace an
        /// existing file must pass overwrite as true.
        /// </summary>
        bool CopyFile(string sourceFileName, string destFileName, bool overwrite = true);
        bool MoveFile(string sourceFileName, string destFileName, bool overwrite = false);

        bool DirectoryExists(string directoryName);
        bool ForceDirectories(string directoryName);
        void DeleteDirectory(string path);

        /// <summary>
        /// Returns the shortcut target for the given session and passes its arguments back through
        /// the out parameter.
        /// </summary>
        string GetShortcutTarget(string shortcutPath, int sessionId, out string arguments);
        List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt);
        List<DirectoryInfo> GetDirectories(string directoryName);

        string[] GetDirectories(string path, string searchPattern);
        /// <summary>
        /// StreamReader is disposable, so the caller must close the returned reader.
        /// </summary>
        StreamReader GenerateStreamReader(string path);

        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);
        long GetFileSize(string file);
        int GetAttributes(string path);

        string GetFilePublisher(string fileName);

        string View { get; }
    }
}
