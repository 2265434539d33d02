/*
 * Returns a named system semaphore, opening an existing one or creating one with a single free
 * slot, so processes using the same name share one lock.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class SemaphoreUtilities
    {
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public static Semaphore OpenExistingOrCreateNew(string name)
        {
            Semaphore semaphore;
            try
            {
                // Throws WaitHandleCannotBeOpenedException when no semaphore has this name, which
                // sends control to the creation branch.
                semaphore = Semaphore.OpenExisting(name);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                semaphore = new Semaphore(1, 1, name);
                var semaphoreSecurity = new SemaphoreSecurity();
                // Grants the Everyone SID full control so processes running under other accounts
                // can open the semaphore.
                semaphoreSecurity.AddAccessRule(new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.FullControl, AccessControlType.Allow));
                semaphore.SetAccessControl(semaphoreSecurity);
            }

            return semaphore;
        }
    }
}
