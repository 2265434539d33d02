/*
 * Holds a shared static native context handle and runs actions under one static lock.
 */
using System;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    class Context
    {
        protected static object _accessLock = "";

        public static IntPtr Value = IntPtr.Zero;

        public static void Lock(Action task)
        {
            lock (_accessLock)
            {
                task();
            }
        }
    }
}
