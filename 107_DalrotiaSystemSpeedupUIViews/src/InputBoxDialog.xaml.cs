/*
 * A WPF input-box window that forwards the IShow, IHasDataContext and IHasOwner members to its own
 * Window members, and passes a Unity-injected container to SetDataContext.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows;


namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class InputBoxDialog : Window, IShow, IHasDataContext, IHasOwner
    {
        /// <summary>
        /// Set-only: Unity assigns this after construction, and the container is passed on rather
        /// than stored.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public InputBoxDialog()
        {
            InitializeComponent();
        }

        public void SetOwner(object owner)
        {
            // Any owner that is not a Window becomes null, so the dialog ends up with no owner.
            Owner = owner as Window;
        }

        // Implementation of IShow methods by corresponding implicit methods

        void IShow.Show()
        {
            Show();
        }

        void IShow.Hide()
        {
            Hide();
        }

        bool? IShow.ShowDialog()
        {
            return ShowDialog();
        }

        void IShow.Close()
        {
            Close();
        }

        double IShow.Top
        {
            get { return Top; }
            set { Top = value; }
        }

        double IShow.Left
        {
            get { return Left; }
            set { Left = value; }
        }

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
