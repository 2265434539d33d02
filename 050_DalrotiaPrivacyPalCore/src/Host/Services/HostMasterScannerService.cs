/*
 * Runs the digital-traces scanners picked by scan group one after another on a background task and
 * reports their combined progress. StartScan checks the request, resolves the backend from the
 * container, filters its scanners, resets the shared counters and sets the busy flag before it
 * starts the task. PerformScan gives each scanner an equal slice of 0–100, and DoScanErrorHandled
 * maps that scanner's own 0–100 progress into its slice. GetStatus reads the same fields while the
 * task writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    public class HostMasterScannerService : HostBaseService, IMasterScannerServiceHost
    {
        #region Properties

        [Dependency]
        public IUnityContainer Container { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Set by StartScan before the task starts and cleared by the task after PerformScan
        /// returns; it blocks new scans and decides what GetStatus reports.
        /// </summary>
        private bool _isBusy = false;
        private int _totalScanners = 0;
        /// <summary>
        /// 1-based: StartScan sets 1 and PerformScan adds one after each scanner, so after the last
        /// scanner it is count+1 until the busy flag clears.
        /// </summary>
        private int _activeScanner = 0;
        private int _totalProgress = 0;

        #endregion

        #region Methods

        private void DoScanErrorHandled(IDigitalTracesScanner scanner, int sessionId, int progressStart, int progressRange)
        {
            Log.Verbose(LogModule.MasterScanner, String.Format("Performing a digital traces scan with scanner {0} of {1}", _activeScanner, _totalScanners));

            try
            {
                Action<int> progressCallback = (int value) =>
                {
                    // Clamping keeps a scanner that reports out-of-range values inside its own
                    // slice of the overall progress.
                    if (value < 0) { value = 0; }
                    else if (value > 100) { value = 100; }

                    // Example with 3 scanners (range 33): the second scanner starts at 33, and a
                    // value of 50 gives 16.5, which Convert.ToInt32 rounds to even (16), so
                    // progress is 49.
                    _totalProgress = progressStart + Convert.ToInt32((((double)value / 100) * progressRange));
                    Log.Verbose(LogModule.MasterScanner, String.Format("Digital traces scanner progress: {0} ({1})", value, _totalProgress));
                };

                // A false result only logs a warning, and the loop in PerformScan goes on with the
                // next scanner.
                if (!scanner.DoScan(sessionId, progressCallback))
                {
                    Log.Warning(LogModule.MasterScanner, String.Format("Digital traces scan with scanner {0} failed", _activeScanner));
                }
                else
                {
                    Log.Verbose(LogModule.MasterScanner, String.Format("Digital traces scan with scanner {0} finished", _activeScanner));
                }
            }
            catch (Exception ex)
            {
                // The scanner's exception is swallowed here so the remaining scanners still run.
                Log.Error(LogModule.MasterScanner, String.Format("Digital traces scan with scanner {0} went wrong: {1}", _activeScanner, ex.Message));
            }
        }

        private void PerformScan(List<IDigitalTracesScanner> scanners, int sessionId)
        {
            Log.Verbose(LogModule.MasterScanner, String.Format("Performing digital traces scan for session {0}", sessionId));

            try
            {
                // Integer division: 3 scanners get 33 each, so the slices add up to 99 and the
                // task sets 100 at the end. StartScan makes sure the count is not zero.
                int progressRange = 100 / scanners.Count;

                for (int scannerIdx = 0; scannerIdx < scanners.Count; scannerIdx++)
                {
                    // The current _totalProgress is this scanner's slice start, which equals
                    // scannerIdx * progressRange.
                    DoScanErrorHandled(scanners[scannerIdx], sessionId, _totalProgress, progressRange);
                    _activeScanner++;
                    // Snaps progress to the slice boundary and drops whatever the callback last
                    // computed.
                    _totalProgress = (scannerIdx + 1) * progressRange;
                }

                Log.Verbose(LogModule.MasterScanner, "Finished digital traces scan");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.MasterScanner, "Unknown error while scanning for digital traces: " + ex.Message);
            }
        }

        #endregion

        #region Contract methods

        public DefaultResponse StartScan(MasterScannerStartScanArgs args)
        {
            // Only one scan runs at a time; a call during a scan returns Busy and changes nothing.
            if (_isBusy)
            {
                Log.Warning(LogModule.MasterScanner, "Digital traces scanner is busy");
                return new DefaultResponse() { Response = EResponse.Busy };
            }

            if (args.Scanners == null || !args.Scanners.Any())
            {
                Log.Error(LogModule.MasterScanner, "No valid digital traces scanner specified to scan with");
                return new DefaultResponse() { Response = EResponse.Faulted };
            }

            var backend = Container.Resolve<IDigitalTracesBackend>();
            List<IDigitalTracesScanner> allScanners = backend.GetScanners();
            if (!allScanners.Any())
            {
                Log.Warning(LogModule.MasterScanner, "No digital traces scanner available");
                return new DefaultResponse() { Response = EResponse.Faulted };
            }

            // Keeps the backend's scanners whose ScanGroup() is among the requested groups, in the
            // backend's order.
            List<IDigitalTracesScanner> matchingScanners = allScanners.Where(scanner => args.Scanners.Contains(scanner.ScanGroup())).ToList();
            if (!matchingScanners.Any())
            {
                Log.Warning(LogModule.MasterScanner, "No matching digital traces scanner available");
                return new DefaultResponse() { Response = EResponse.Faulted };
            }

            // The counters are reset here for the new run; GetStatus reads them only while _isBusy
            // is true.
            _totalScanners = matchingScanners.Count;
            _activeScanner = 1;
            _totalProgress = 0;
            _isBusy = true;

            TaskFactory.Start("HostMasterScannerTask",
                () =>
                {
                    PerformScan(matchingScanners, args.SessionId);
                    // Forces 100 because the equal integer slices can add up to less.
                    _totalProgress = 100;
                    _isBusy = false;
                },
                null);

            return new DefaultResponse() { Response = EResponse.OK };
        }

        public ScannerStatusResponse GetStatus()
        {
            if (_isBusy)
            {
                Log.Verbose(LogModule.MasterScanner, String.Format("Digital traces scan is busy with scanner {0} of {1}", _activeScanner, _totalScanners));
                return new ScannerStatusResponse() { ActiveScanner = _activeScanner, TotalScanners = _totalScanners, TotalProgress = _totalProgress, Response = EResponse.InProgress };
            }
            else
            {
                // When idle it reports zero scanners and OK, and TotalProgress is not set.
                return new ScannerStatusResponse() { ActiveScanner = 0, TotalScanners = 0, Response = EResponse.OK };
            }
        }

        #endregion
    }
}
