using System;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IDigitalTracesScanner
    {
        /// <summary>
        /// Starts the specified DigitalTracesScanner scanner.
        /// </summary>
        /// <param name="sessionId">Asynchr Tracks if multiple scans/cleaning or instances are running in parallel</param>
        /// <param name="progressUpdate">a class lamda for progress update</param>
        /// <returns></returns>
        bool DoScan(int sessionId, Action<int> progressUpdate);

        /// <summary>
        /// The group this scanner belongs to. Several scanners may report the same group.
        /// </summary>
        MasterScannerScanner ScanGroup();
    }
}
