namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;

    #endregion

    /// <summary>
    /// Host-side events raised when a scanner starts and finishes, naming that scanner.
    /// </summary>
    public interface IScannerServiceHostCommunication
    {
        #region Events.

        //  Notify consumers that the scanner has started.
        event EventHandler<ScannerScanEventArgs> ScanStarted;

        //  Notify consumers that the scanner has finished.
        event EventHandler<ScannerScanEventArgs> ScanFinished;

        #endregion
    }
}
