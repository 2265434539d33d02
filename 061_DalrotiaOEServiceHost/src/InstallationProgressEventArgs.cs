/*
 * Event data carrying the current installation progress value as an integer, settable after
 * construction.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class InstallationProgressEventArgs : EventArgs
    {
        public InstallationProgressEventArgs(int currentInstallationProgressValue)
        {
            CurrentInstallationProgressValue = currentInstallationProgressValue;
        }

        public int CurrentInstallationProgressValue { get; set; }
    }
}
