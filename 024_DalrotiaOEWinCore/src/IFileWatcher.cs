using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Watcher which watches a file, can dump operating time into registry and delete history in case of tampering
    /// </summary>
    public interface IFileWatcher
    {
        /// <summary>
        /// Notifies that the file was found, can be a moved file
        /// </summary>
        event EventHandler<EventArgs<string>> FileFound;

        /// <summary>
        /// Notifies that the file has been changed
        /// </summary>
        event EventHandler<System.IO.FileSystemEventArgs> FileChanged;

        /// <summary>
        /// The path where we watch for the file
        /// </summary>
        string WatchedPath { get; }

        /// <summary>
        /// The file we watch
        /// </summary>
        string WatchedFilter { get; }

        /// <summary>
        /// Starts watching, input is the file we are supposed to check, can be moved
        /// </summary>
        /// <param name="filePath">The full path to the file to check, can be moved</param>
        /// <param name="defaultWatchingDirectory">The default watching directory to use if the filePath is not valid</param>
        /// <returns>Success indicator</returns>
        bool Start(string filePath, string defaultWatchingDirectory);

        /// <summary>
        /// Stops all watching
        /// </summary>
        /// <returns>Success indicator</returns>
        bool Stop();

        /// <summary>
        /// Changes the file location, can be used by the users and the service side to announce moves of the file
        /// </summary>
        /// <param name="file">The new file location</param>
        void ChangeFilter(string file);
    }
}
