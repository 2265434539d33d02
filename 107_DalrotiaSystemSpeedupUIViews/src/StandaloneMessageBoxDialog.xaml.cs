/*
 * Window that can be driven through the IShow interface, whose explicit members pass show, hide,
 * modal show, close and position straight to the Window. Unity injects the container used for its
 * data context, and SetOwner attaches it to an owner window.
 */
using System.Windows;

using Dalrotia.SystemSpeedup.UI.Common;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for StandaloneMessageBoxDialog.xaml
    /// </summary>
    public partial class StandaloneMessageBoxDialog : Window, IShow, IHasDataContext, IHasOwner
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }

        public StandaloneMessageBoxDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Anything that is not a Window, including null, leaves Owner null.
        /// </summary>
        public void SetOwner(object owner)
        {
            Owner = owner as Window;
        }

        #region IShow Interface

        void IShow.Show()
        {
            Show();
        }

        void IShow.Hide()
        {
            Hide();
        }

        /// <summary>
        /// Returns the result Window.ShowDialog gives once the modal window closes.
        /// </summary>
        bool? IShow.ShowDialog()
        {
            return ShowDialog();
        }

        void IShow.Close()
        {
            Close();
        }

        double IShow.Top { get => Top; set => Top = value; }

        double IShow.Left { get => Left; set => Left = value; }

        #endregion
    }
}
