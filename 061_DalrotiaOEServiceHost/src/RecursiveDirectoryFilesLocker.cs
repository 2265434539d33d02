/*
 * Holds read-access locks on a fixed list of files, given directly or gathered recursively from a
 * directory. Lock opens one handle per file and stores it by path, and Unlock or Dispose releases
 * every stored handle. Lock should run once, before Unlock or disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class RecursiveDirectoryFilesLocker : IDisposable
    {
        private readonly ReadOnlyCollection<string> files;

        public RecursiveDirectoryFilesLocker(string directory) : this(
            SystemIOWrapper.Instance.GetAllFilesRecursive(directory).ToList())
        {
        }

        private readonly Dictionary<string, FileLockHandle> lockedFiles = new Dictionary<string, FileLockHandle>();

        public RecursiveDirectoryFilesLocker(List<string> files)
        {
            this.files = new ReadOnlyCollection<string>(files);
        }

        public void Lock()
        {
            foreach (var f in files)
            {
                // Relative paths resolve against the application base directory, and Path.Combine
                // returns an absolute path unchanged. Add throws if a path appears twice or Lock
                // runs again.
                lockedFiles.Add(f, FileLockHandle.SetReadAccess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)));
            }
        }

        public void Unlock()
        {
            foreach (var h in lockedFiles.Values)
            {
                h.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unlock();
            }
        }
    }
}
