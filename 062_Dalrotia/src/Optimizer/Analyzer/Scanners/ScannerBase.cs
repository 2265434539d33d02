using System;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    /// <summary>
    /// Shared logging and item-found notification for scanners. Both the log and the event are
    /// optional.
    /// </summary>
    public class ScannerBase
    {
        /// <summary>
        /// Function used to log text.
        /// It will receive a message and if it's an error or not.
        /// </summary>
        public Action<string, bool> Log { get; set; }

        /// <summary>
        /// Writes to log, if the log action is set.
        /// </summary>
        public void WriteLog(string s, bool error)
        {
            if (Log != null)
            {
                Log(s, error);
            }
        }

        #region ItemFound
        public event ScannerOnItemFoundEventHandler OnItemFound;

        /// <summary>
        /// Does nothing when no handler is attached. The event is read twice, so a handler removed
        /// between the two reads is still called.
        /// </summary>
        protected void NotifyItemFound(string location)
        {
            if (OnItemFound == null)
            {
                return;
            }
            var args = new ScannerOnItemFoundEventArgs {Location = location};
            OnItemFound(this, args);
        }
        #endregion
    }
}
