/*
 * Keeps one handle per path, obtained through FileLockHandle.SetReadAccess, and releases handles
 * through Unlock, UnlockAll or Dispose. The paths given to the constructor are the default set
 * used by the parameterless LockAll.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    internal class FilesLocker : IDisposable
    {
        private readonly ReadOnlyCollection<string> _filesPaths;
        /// <summary>
        /// Keyed by path with the default case-sensitive comparer, so one file spelled in two ways
        /// gets two handles.
        /// </summary>
        private readonly Dictionary<string, FileLockHandle> _lockedFiles = new Dictionary<string, FileLockHandle>();

        public FilesLocker(ReadOnlyCollection<string> filesPaths = null)
        {
            // A null argument becomes an empty collection, so the parameterless LockAll then does
            // nothing.
            _filesPaths = filesPaths ?? new ReadOnlyCollection<string>(new string[] { });
        }

        public virtual void LockAll()
        {
            LockAll(_filesPaths);
        }

        public virtual void LockAll(IEnumerable<string> filePaths)
        {
            foreach (string filePath in filePaths)
            {
                Lock(filePath);
            }
        }

        public void UnlockAll()
        {
            foreach (FileLockHandle lockedFile in _lockedFiles.Values)
            {
                lockedFile.Release();
            }
        }

        public void Unlock(string filePath)
        {
            if (!_lockedFiles.ContainsKey(filePath))
            {
                return;
            }

            // Releases the handle before removing the entry, so nothing stays tracked for this
            // path.
            _lockedFiles[filePath].Release();
            _lockedFiles.Remove(filePath);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected void Lock(string filePath)
        {
            // A path already in the dictionary is skipped, so repeated calls acquire only one
            // handle per path.
            if (!_lockedFiles.ContainsKey(filePath))
            {
                _lockedFiles.Add(filePath, FileLockHandle.SetReadAccess(filePath));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnlockAll();
            }
        }
    }
}
