/*
 * Common base for the scanners. It holds a Log callback that receives a message and an error flag,
 * and an OnItemFound event that carries each found path. WriteLog and NotifyItemFound do nothing
 * when no callback or handler is attached, so a scanner can run without either.
 */
using System;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    #region Event Handler definitions

    public delegate void ScannerOnItemFoundEventHandler(Object sender, ScannerOnItemFoundEventArgs args);
    #endregion

    #region Event args

    public class ScannerOnItemFoundEventArgs : EventArgs
    {      
        #region Public properties

        public string Location { get; set; }
        #endregion 
    }
    #endregion

    #region ScannerBase
    public class ScannerBase
    {
        #region Public properties

        /// <summary>
        /// The second argument is true for errors and false for routine messages.
        /// </summary>
        public Action<string, bool> Log { get; set; }
        #endregion

        #region Public methods

        public void WriteLog(string s, bool error)
        {
            Log?.Invoke(s, error);
        }
        #endregion

        #region Events

        public event ScannerOnItemFoundEventHandler OnItemFound;
        #endregion

        #region Protected methods

        protected void NotifyItemFound(string location)
        {
            OnItemFound?.Invoke(this, new ScannerOnItemFoundEventArgs
            {
                Location = location,
            });
        }

        #endregion
    }
    #endregion
}
