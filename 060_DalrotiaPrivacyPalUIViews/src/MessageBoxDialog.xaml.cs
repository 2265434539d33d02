/*
 * Message box view that hands its Unity-injected container to SetDataContext and exposes its own
 * DataContext through IHasDataContext.
 */
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class MessageBoxDialog : IHasDataContext
    {
        /// <summary>
        /// Unity fills this write-only property after the constructor runs, so InitializeComponent
        /// has already completed.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        public MessageBoxDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards to the view's own DataContext.
        /// </summary>
        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
