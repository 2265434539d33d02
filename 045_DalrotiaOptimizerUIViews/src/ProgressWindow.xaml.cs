/*
 * Shows a progress display as a WPF window that the rest of the UI drives through the IShow,
 * IHasDataContext and IHasOwner interfaces rather than the Window type. Unity fills the write-only
 * Container property, whose setter hands the container to SetDataContext. The interface members
 * otherwise forward to the matching Window members.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window, IShow, IHasDataContext, IHasOwner 
    {
        
        /// <summary>
        /// Marked for Unity property injection, so this setter runs when the container builds the
        /// window.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public ProgressWindow()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// The as cast leaves Owner null for anything that is not a Window.
        /// </summary>
        public void SetOwner(object owner)
        {
            this.Owner = owner as Window;
        }

        #region IShow

        void IShow.Show()
        {
            this.Show();

        }

        void IShow.Hide()
        {
            this.Hide();
        }

        /// <summary>
        /// Blocks until the window closes and returns the window's DialogResult.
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

        #region IHasDataContext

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

        #endregion
    
    }
}
