/*
 * Shows a disk details popup and keeps at most one such popup open across all instances. A change
 * of the IsPopupOpen dependency property is copied into a CLR property that has its own backing
 * field. Opening closes whichever control holds the popup, claims the shared static slot and hooks
 * every enclosing ScrollViewer so that scrolling closes the popup at once. Closing through the
 * property waits 500 ms on a cancellation token, so setting true again within that window keeps
 * the popup up. ClosePopup and DoClosePopup close without waiting.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for DiskInfoControl.xaml
    /// </summary>
    public partial class DiskInfoControl : UserControl
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            "IsPopupOpen", 
            typeof(bool), 
            typeof(DiskInfoControl),
            new PropertyMetadata(false, ChangeIsPopupOpen));

        /// <summary>
        /// Shared by every instance: the control whose popup is currently open, or null.
        /// </summary>
        private static DiskInfoControl _controlWithOpenedPopup;

        /// <summary>
        /// Token for the pending delayed close; cancelling it aborts that close.
        /// </summary>
        private CancellationTokenSource _closeTokenSource;

        private static void ChangeIsPopupOpen(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == null || obj == null)
            {
                return;
            }
            ((DiskInfoControl)obj).IsPopupOpen = (bool)args.NewValue;
        }

	    private bool _isPopupOpen;

		public bool IsPopupOpen
	    {
	        get
	        {
	            return this._isPopupOpen;
	        }
	        set
	        {
                // Setting true while already open cancels a pending delayed close, so a reopen
                // within the 500 ms delay keeps the popup showing.
                if (value && this._isPopupOpen && this._closeTokenSource != null)
                {
                    this._closeTokenSource.Cancel();
                }
	            if (value == this._isPopupOpen)
	            {
	                return;
	            }

                if (value)
                {
                    // Closing the previous owner here, before claiming the slot, is what limits
                    // the application to one open popup.
                    if (_controlWithOpenedPopup != null)
                    {
                        _controlWithOpenedPopup.ClosePopup();
                    }
                    _controlWithOpenedPopup = this;
                    this._isPopupOpen = true;
                    this.DiskInfoPopup.IsOpen = true;

                    this.CloseOnScroll(true);
                }
                else if (this._isPopupOpen)
                {
                    this.ClosePopupWithDelay();
                }
            }
	    }

        /// <summary>
        /// Walks from this control up the visual tree to the root. It adds or removes the scroll
        /// handler on every ScrollViewer it finds, so scrolling in any enclosing viewer reaches
        /// ClosePopup.
        /// </summary>
        private void CloseOnScroll(bool register)
        {
            var parent = (DependencyObject)this;
            do
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is ScrollViewer)
                {
                    if (register)
                    {
                        (parent as ScrollViewer).ScrollChanged += this.ClosePopup;
                    }
                    else
                    {
                        (parent as ScrollViewer).ScrollChanged -= this.ClosePopup;
                    }
                }
            }
            while (parent != null);
        }

        private void ClosePopup(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
        {
            // Animation is switched off for this one close so the popup disappears at once instead
            // of animating while content moves. The saved setting is restored afterwards for later
            // opens.
            var tmpSetting = this.DiskInfoPopup.PopupAnimation;
            this.DiskInfoPopup.PopupAnimation = PopupAnimation.None;
            this.ClosePopup();
            this.DiskInfoPopup.PopupAnimation = tmpSetting;
            // Unhooks the handlers added on open; the next open registers them again.
            this.CloseOnScroll(false);
        }

        private void ClosePopupWithDelay()
        {
            if (this._closeTokenSource != null)
            {
                this._closeTokenSource.Cancel();
            }

            // Each delayed close gets its own source, and the previous one was cancelled just
            // above.
            this._closeTokenSource = new CancellationTokenSource();
            TaskFactory.Start(
                "WaitAndClosePopup", 
                () =>
                    {
                        // WaitOne returns true when the token is cancelled within 500 ms, so a
                        // reopen or an immediate close in that window drops this close.
                        if (this._closeTokenSource.Token.WaitHandle.WaitOne(500))
                        {
                            return;
                        }
                        // Closing touches the popup, so the close is marshalled onto the
                        // application dispatcher.
                        Application.Current.Dispatcher.Invoke(this.DoClosePopup);
                    }, 
                    this._closeTokenSource.Token,
                    null);
        }

        private void ClosePopup()
        {
            if (!this._isPopupOpen)
            {
                return;
            }

            // Cancels any pending delayed close so that it cannot fire after this immediate close.
            if (this._closeTokenSource != null)
            {
                this._closeTokenSource.Cancel();
            }
            this.DoClosePopup();
        }

        private void DoClosePopup()
        {
            this._isPopupOpen = false;
            this.DiskInfoPopup.IsOpen = false;
            // Clears the shared slot so the next control that opens has nothing to close.
            _controlWithOpenedPopup = null;
        }

        public DiskInfoControl()
        {
            this.InitializeComponent();
        }
    }
}
