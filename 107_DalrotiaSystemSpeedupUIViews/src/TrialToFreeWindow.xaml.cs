/*
 * Sets the window's corner radius, margin and resize flag, keeps it out of the taskbar, and
 * exposes it through IShow, IHasDataContext and IHasOwner by forwarding each member to the
 * underlying Window. Unity injects its container through the Container property to attach the view
 * model. Once the content has rendered, the window passes its native handle to WinApi32Window for
 * activation and logs any failure instead of letting the exception escape.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.UI.Common;
    using Dalrotia.SystemSpeedup.UI.Styles.Windows;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for TrialToFreeWindow.xaml
    /// </summary>
    public partial class TrialToFreeWindow : CustomWindow, IHasDataContext, IShow, IHasOwner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrialToFreeWindow"/> class.
        /// </summary>
        public TrialToFreeWindow()
        {
            // These values are assigned before InitializeComponent, so any of them that the markup
            // also sets will end up with the markup's value.
            this.Radius = new CornerRadius(5);
            this.ResizePossible = false;
            this.ShowInTaskbar = false;
            this.WindowMargin = new Thickness(10);
            this.InitializeComponent();
        }
        #region Implementation of IOwned

        /// <summary>
        /// Sets the owner of the window
        /// </summary>
        /// <param name="owner">the window to act as the owner</param>
        public void SetOwner(object owner)
        {
            this.Owner = owner as Window;
        }
        #endregion

        /// <summary>
        /// Ensures the window will be always on top
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arg</param>
        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                // The native handle exists at this point because ContentRendered is raised only
                // after the window has been shown and drawn.
                IntPtr windowHandle = new WindowInteropHelper(this).Handle;
                WinApi32Window.ActivateMainWindow(windowHandle);
            }
            catch (Exception ex)
            {
                // The exception is logged and then swallowed, so a failed activation leaves the
                // window open and usable rather than propagating out of the event handler.
                Log.Error(LogModule.UI, "Window activation failed: " + ex.Message);
            }
        }

        #region IHasDataContext
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                UnityResolutionExtensions.SetDataContext(this, value);
            }
        }
        #endregion IHasDataContext

        #region IShow Members
        void IShow.Show()
        {
            this.Show();
        }

        void IShow.Hide()
        {
            this.Hide();
        }

        /// <summary>
        /// As with Window.ShowDialog, this call blocks until the window closes and then returns its
        /// DialogResult.
        /// </summary>
        bool? IShow.ShowDialog()
        {
            return this.ShowDialog();
        }

        void IShow.Close()
        {
            this.Close();
        }

        double IShow.Top
        {
            get
            {
                return this.Top;
            }

            set
            {
                this.Top = value;
            }
        }

        double IShow.Left
        {
            get
            {
                return this.Left;
            }

            set
            {
                this.Left = value;
            }
        }
        #endregion

        #region IHasDataContext Members

        object IHasDataContext.DataContext
        {
            get
            {
                return this.DataContext;
            }

            set
            {
                this.DataContext = value;
            }
        }
        #endregion IHasDataContext Members
    }
}
