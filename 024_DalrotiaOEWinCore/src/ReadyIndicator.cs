/*
 * Signals readiness across processes through a named mutex. SetReady creates the mutex, IsReady
 * checks by name whether it exists, and Dispose closes the handle this object holds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Dalrotia.OE.WinCore
{
    public class ReadyIndicator : IDisposable
    {
        private readonly string mutexName;
        private Mutex mutex;
        private bool disposed;

        public ReadyIndicator(string mutexName)
        {
            this.mutexName = mutexName;
        }

        public void SetReady()
        {
            try
            {
                // Requests initial ownership. Any failure to create the mutex is silently ignored,
                // which leaves the indicator unset.
                mutex = new Mutex(true, mutexName);
            }
            catch
            {
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public bool IsReady()
        {
            // Works from any process that knows the name, including processes that never called
            // SetReady.
            return MutexHelper.Exists(mutexName);
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (mutex != null)
                    {
                        // Closing this handle lets the named mutex disappear once no other handle
                        // refers to it. After that, IsReady reports false.
                        mutex.Close();
                        mutex = null;
                    }
                }

                disposed = true;
            }
        }
    }
}
