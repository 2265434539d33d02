using System;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IDigitalTracesCleaner
    {
        /// <summary>
        /// Starts the specified DigitalTracesCleaner cleaner.
        /// </summary>
        /// <param name="sessionId">Asynchr Tracks if multiple scans/cleaning or instances are running in parallel</param>
        /// <param name="progressUpdate">a lamda progress callback</param>
        /// <returns></returns>
        bool DoClean(int sessionId, Action<int> progressUpdate);

        /// <summary>
        /// The group this cleaner belongs to, which matches it to scanners of the same group.
        /// </summary>
        MasterScannerScanner ScanGroup();
    }
}
