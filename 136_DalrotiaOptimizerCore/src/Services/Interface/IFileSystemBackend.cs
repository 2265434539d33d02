/*
 * File system abstraction for the services: reading and writing text, existence checks, copy, move
 * and delete, directory creation and listing, per-session shortcut resolution, and file size,
 * attributes and publisher lookups.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IFileSystemBackend
    {
        bool WriteAllText( string path, string contents );
        string ReadAllText( string path );
        bool FileExists( string path );
        bool FileExistsEnv( string path, bool checkRedir );
        void DeleteFile( string path );
        /// <summary>
        /// CopyFile overwrites by default while MoveFile does not; pass the flag explicitly when
        /// the default does not fit.
        /// </summary>
        bool CopyFile( string sourceFileName, string destFileName, bool overwrite = true );
        bool MoveFile( string sourceFileName, string destFileName, bool overwrite = false );
        bool DirectoryExists( string directoryName );
        bool ForceDirectories( string directoryName );
        void DeleteDirectory( string path );
        /// <summary>
        /// Returns the shortcut's target and hands back its arguments through the out parameter;
        /// resolution takes a session id.
        /// </summary>
        string GetShortcutTarget( string shortcutPath, int sessionId, out string arguments );
        string View { get; }
        List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt );
        List<DirectoryInfo> GetDirectories( string directoryName );
        /// <summary>
        /// The returned reader is disposable, so the caller must dispose it.
        /// </summary>
        StreamReader GenerateStreamReader( string path );
        FileInfo[] GetFiles( DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption );
        long GetFileSize(string file);
        int GetAttributes(string path);
        string GetFilePublisher( string fileName );
    }
}
