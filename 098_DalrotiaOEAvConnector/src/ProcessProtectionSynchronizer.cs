/*
 * Mirrors the configured process-protection setting onto the current process: each Update reads
 * the setting and calls the protector only when the value differs from the last one seen.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector
{
    public class ProcessProtectionSynchronizer
    {
        /// <summary>
        /// Starts at -1, which matches neither 0 nor 1, so the first Update always calls the
        /// protector.
        /// </summary>
        static int previousProtectionStatus = -1;
        static IProcessProtector processProtector = new ProcessProtector();

        internal static IProcessProtector ProcessProtector
        {
            get { return ProcessProtectionSynchronizer.processProtector; }
            set { ProcessProtectionSynchronizer.processProtector = value; }
        }

        public static void Update()
        {
            int currentProtectionStatus = AvConfiguration.IsProcessProtectionEnabled() == true ? 1 : 0;

            if (ProcessProtectionSynchronizer.previousProtectionStatus == currentProtectionStatus)
            {
                return;
            }

            // Stored before the protector call, so a call that throws is not retried while the
            // setting stays the same.
            ProcessProtectionSynchronizer.previousProtectionStatus = currentProtectionStatus;

            if (currentProtectionStatus == 1)
            {
                ProcessProtectionSynchronizer.ProcessProtector.ProtectCurrentProcess();
            }
            else
            {
                ProcessProtectionSynchronizer.ProcessProtector.UnprotectCurrentProcess();
            }
        }
    }
}
