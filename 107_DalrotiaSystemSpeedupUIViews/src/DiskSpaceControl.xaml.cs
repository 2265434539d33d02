/*
 * Shows a disk information popup that opens at once and closes only after half a second, so a new
 * open request in that time keeps it open. Setting IsPopupOpen, directly or through the dependency
 * property callback, drives the state. A close starts a background wait that runs the close on the
 * UI dispatcher. Opening one control's popup first closes the popup of the control that opened
 * before it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Threading;

namespace Dalrotia.SystemSpeedup.UI.Views {

	/// <summary>
	/// Interaction logic for DiskSpaceControl.xaml
	/// </summary>
	public partial class DiskSpaceControl : UserControl 
	{
        /// <summary>
        /// Shared by all instances; holds the control whose popup is open, or null.
        /// </summary>
        private static DiskSpaceControl _controlWithOpenedPopup = null;

	    private bool _isPopupOpen = false;

	    private CancellationTokenSource _closeTokenSource;

		 #region Dependency properties

		public static readonly DependencyProperty IsPopupOpenProperty =
		   DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(DiskSpaceControl),
		   new PropertyMetadata(false, changeIsPopupOpen));

        /// <summary>
        /// Passes the new value to the CLR property, which keeps the real state in _isPopupOpen
        /// rather than in the dependency property store.
        /// </summary>
        private static void changeIsPopupOpen(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                var diskSpaceControl = (DiskSpaceControl)obj;
                diskSpaceControl.IsPopupOpen = (bool)args.NewValue;
            }
        }

        public bool IsPopupOpen
        {
            get
            {
                return _isPopupOpen;
            }
            set
            {
                // Reopening during the 500 ms delay cancels the pending close; the state is still
                // true, so the next check returns and the popup stays open.
                if(value && _isPopupOpen && _closeTokenSource != null)
                {
                    _closeTokenSource.Cancel();
                }

                if (value == _isPopupOpen)
                {
                    return;
                }
                if (value)
                {
                    if(_controlWithOpenedPopup != null)
                    {
                        _controlWithOpenedPopup.ClosePopup();
                    }
                    _controlWithOpenedPopup = this;
                    _isPopupOpen = true;
                    this.DiskInfoPopup.IsOpen = true;
                }
                else
                {                                        
                    if (!_isPopupOpen)
                    {
                        return;
                    }
                    this.ClosePopupWithDelay();                                           
                }
            }
        }

        private void ClosePopupWithDelay()
        {
            if (_closeTokenSource != null)
            {
                _closeTokenSource.Cancel();
            }
            _closeTokenSource = new CancellationTokenSource();                              
            TaskFactory.Start("WaitAndClosePopup", () =>
            {
                // WaitOne returns true only if cancellation is signalled within 500 ms; otherwise
                // the close is invoked on the UI thread, where the popup must be changed.
                var canceled = this._closeTokenSource.Token.WaitHandle.WaitOne(500);
                if(canceled)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(this.DoClosePopup));                
            }, _closeTokenSource.Token, null);            

        }

        /// <summary>
        /// Closes at once and cancels any delayed close; used so the earlier popup goes away before
        /// another control's popup opens.
        /// </summary>
        private void ClosePopup()
        {
            if (!_isPopupOpen)
            {
                return;
            }

            if (_closeTokenSource != null)
            {
                _closeTokenSource.Cancel();
            }
            
            this.DoClosePopup();        
        }

        private void DoClosePopup()
        {
            _isPopupOpen = false;
            this.DiskInfoPopup.IsOpen = false;
            _controlWithOpenedPopup = null;
        }

		#endregion

        public DiskSpaceControl ()
		{
			InitializeComponent();
		}
	}
}
