/*
 * Checks whether a Windows Installer operation is in progress by trying to open the global mutex
 * that Windows Installer holds while it runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IMsiUtilities))]
    public class MsiUtilities : IMsiUtilities
    {
        private const string MsiMutexName = @"Global\_MSIExecute";

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public bool IsAnotherMsiCurrentlyRunning()
        {
            try
            {
                using (Mutex.OpenExisting(MsiMutexName))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Being denied access still proves the mutex exists, so it counts as running; any
                // other failure, such as the mutex not existing, gives false.
                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }
    }
}
