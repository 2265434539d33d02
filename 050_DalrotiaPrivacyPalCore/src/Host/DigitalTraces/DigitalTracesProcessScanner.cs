/*
 * Runs one named digital traces scan through the helper executable and relays its progress to the
 * callback given to DoScan. The callback is kept in a field only while DoScan runs and is cleared
 * in finally, so progress raised after the call returns is dropped.
 */
using System;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesProcessScanner : DigitalTracesProcessBase, IDigitalTracesScanner
    {
        private const string DigitalTracesScanner = "Dalrotia.PrivacyPal.Core.DigitalTraces.exe";

        private readonly string _name;
        private readonly MasterScannerScanner _scanGroup;

        private Action<int> _progressUpdateAction;

        public DigitalTracesProcessScanner(MasterScannerScanner scanGroup, string name)
        {
            _scanGroup = scanGroup;
            _name = name;
        }

        protected override void OnProgress(int progress)
        {
            if (_progressUpdateAction != null)
            {
                _progressUpdateAction(progress);
            }
        }

        public bool DoScan(int sessionId, Action<int> progressUpdate)
        {
            // One field holds the callback, so an instance serves a single DoScan at a time.
            _progressUpdateAction = progressUpdate;
            try
            {
                return StartProcessAndWait(DigitalTracesScanner, _name, sessionId);
            }
            finally
            {
                _progressUpdateAction = null;
            }
        }

        public MasterScannerScanner ScanGroup()
        {
            return _scanGroup;
        }
    }
}
