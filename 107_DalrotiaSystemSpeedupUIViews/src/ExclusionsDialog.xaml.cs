/*
 * Wraps a WPF window so it can be driven through the IShow, IHasDataContext and IHasOwner
 * interfaces, forwarding each interface member straight to the matching Window member. The view
 * model is attached when Unity injects its container into the Container property, and the window
 * centres itself on screen once its markup has loaded.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows;
    using Dalrotia.SystemSpeedup.UI.Common;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for ExclusionsDialog.xaml
    /// </summary>
    public partial class ExclusionsDialog : IHasDataContext, IShow, IHasOwner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExclusionsDialog"/> class.
        /// </summary>
        public ExclusionsDialog()
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent, so it replaces any startup location given in the
            // markup.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Unity sets this write-only property when it builds the dialog, and the setter passes the
        /// container together with this window to SetDataContext.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                UnityResolutionExtensions.SetDataContext(this, value);
            }
        }

        #region Implementation of IOwned

        public void SetOwner(object owner)
        {
            // The as cast leaves Owner null instead of throwing when the argument is null or is
            // not a Window.
            this.Owner = owner as Window;
        }

        #endregion Implementation of IOwned

        #region Implementation of IShow

        void IShow.Show()
        {
            this.Show();
        }

        void IShow.Hide()
        {
            this.Hide();
        }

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

        #region Implementation of IHasDataContext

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

        #endregion Implementation of IHasDataContext
    }
}
