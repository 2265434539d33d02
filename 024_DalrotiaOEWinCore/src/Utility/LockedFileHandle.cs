/*
 * Releases a file lock taken by FileLocker once disposed or finalized, whichever comes first.
 */
using System;

namespace Dalrotia.OE.WinCore.Utility
{
    public class LockedFileHandle : IDisposable
    {
        private readonly string fileName;
        private bool disposed;

        public LockedFileHandle(string fileName)
        {
            this.fileName = fileName;
        }

        ~LockedFileHandle()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Unlock works by file name, so disposing any handle for a name releases the lock
                // for every handle to that name.
                FileLocker.Unlock(this.fileName);
                disposed = true;
            }
        }
    }
}
