/*
 * Tells whether this process is the first to create a named mutex: IsFirst is true when the
 * constructor created it. With global set, the name gets the Global\ prefix, which is shared
 * across sessions, and everyone is granted full access; otherwise the mutex is session-local and
 * requested with initial ownership.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class SingleInstance : IDisposable
    {
        private readonly Mutex _mutex;

        public bool IsFirst;
        
        public SingleInstance(string name, bool global)
        {

            if (global)
            {
                var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                  MutexRights.FullControl, AccessControlType.Allow);
                var security = new MutexSecurity();
                security.AddAccessRule(rule);
                _mutex = new Mutex(false, "Global\\" + name, out IsFirst, security);
            }
            else
            {
                _mutex = new Mutex(true, name, out IsFirst);
            }
        }

        public void Dispose()
        {
            if (_mutex != null)
                _mutex.Dispose();
        }
    }
}
