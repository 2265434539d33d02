using System.Collections.Generic;
using System.IO;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Keeps at most one open stream per file name. Names are compared exactly as passed, so two
    /// spellings of the same path open two streams.
    /// </summary>
    public static class FileLocker
    {
        private static readonly Dictionary<string, FileStream> LockedFiles = new Dictionary<string, FileStream>(); 

        public static LockedFileHandle Lock(string fileName)
        {
            lock (LockedFiles)
            {
                // A repeated Lock on the same name reuses the existing stream. Every handle shares
                // that stream, so disposing any one of them unlocks the file for all.
                if (!LockedFiles.ContainsKey(fileName))
                {
                    LockedFiles.Add(fileName, LockFile(fileName));
                }
            }

            return new LockedFileHandle(fileName);
        }

        // Use FileShare.Read mode here all other processes can read the file
        // so that atomic installers can read the file. If we use FileShare.None mode
        // atomic installers not working properly, because they can not read the locked file.
        private static FileStream LockFile(string fileName)
        {
            // FileMode.Open throws if the file is missing. The exception leaves Lock, and nothing
            // is added to the dictionary.
            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static void Unlock(string fileName)
        {
            lock (LockedFiles)
            {
                if (LockedFiles.ContainsKey(fileName))
                {
                    LockedFiles[fileName].Dispose();
                    LockedFiles.Remove(fileName);
                }
            }
        }
    }
}
