namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    using System;

    using BackendInterfaces;

    using Contracts;

    /// <summary>
    /// Cleans digital traces by running a separate executable and waiting for it, while passing the
    /// process's progress on to the caller.
    /// </summary>
    public class DigitalTracesProcessCleaner : DigitalTracesProcessBase, IDigitalTracesCleaner
    {
        #region Constants

        private const string DigitalTracesCleaner = "Dalrotia.PrivacyPal.Core.DigitalTraces.exe";

        #endregion

        #region Private Fields

        private readonly string _name;

        private readonly MasterScannerScanner _scanGroup;

        private Action<int> _progressUpdateAction;

        #endregion

        #region Public Constructors

        public DigitalTracesProcessCleaner(MasterScannerScanner scanGroup, string name)
        {
            _scanGroup = scanGroup;
            _name = name;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Progress is forwarded only while DoClean is running. Outside it the callback is null and
        /// updates are dropped.
        /// </summary>
        protected override void OnProgress(int progress)
        {
            if (_progressUpdateAction != null)
                _progressUpdateAction(progress);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// This methods cleans digital traces by starting a process to clean them.
        /// Return code of this clean method is the success returend from the triggered process.
        /// </summary>
        /// <param name="progressUpdate">process progress callback</param>
        /// <param name="sessionId">Id of th current scan</param>
        public bool DoClean(int sessionId, Action<int> progressUpdate)
        {
            // The callback is set before the process starts, so early progress reports are not
            // lost.
            _progressUpdateAction = progressUpdate;

            try
            {
                var res = StartProcessAndWait(DigitalTracesCleaner, _name, sessionId);
                return res;
            }
            finally
            {
                // Cleared in finally, even if starting the process throws, so a finished clean
                // never calls an old callback.
                _progressUpdateAction = null;
            }
        }

        public MasterScannerScanner ScanGroup()
        {
            return _scanGroup;
        }

        #endregion
    }
}
