/*
 * Checks whether a named mutex exists by trying to open it with read-permission rights only.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.WinCore
{
    public static class MutexHelper
    {
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static bool Exists(string name)
        {
            try
            {
                // The handle is opened only to prove the mutex exists and is closed at once.
                using (Mutex.OpenExisting(name, MutexRights.ReadPermissions))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied means the mutex exists but its security refuses this caller, so it
                // still counts as present. Any other failure counts as absent.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
