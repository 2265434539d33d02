namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows.Controls;

    using Dalrotia.SystemSpeedup.UI.Common;

    using Microsoft.Practices.Unity;

    public partial class DefragmenterDetails : UserControl, IHasDataContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefragmenterDetails" /> class.
        /// </summary>
        public DefragmenterDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            // The injected container is handed to SetDataContext, which sets this view's
            // DataContext from it; nothing else on this view assigns one.
            set => this.SetDataContext(value);
        }

        #region IHasDataContext

        /// <summary>
        /// Explicit implementation so IHasDataContext callers can read or replace the WPF
        /// DataContext without a cast to FrameworkElement.
        /// </summary>
        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        #endregion
    }
}
