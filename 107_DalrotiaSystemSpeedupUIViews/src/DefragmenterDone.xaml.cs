namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows.Controls;

    using Dalrotia.SystemSpeedup.UI.Common;

    using Microsoft.Practices.Unity;

    public partial class DefragmenterDone : UserControl, IHasDataContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefragmenterDone" /> class.
        /// </summary>
        public DefragmenterDone()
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
            // DataContext from it.
            set => this.SetDataContext(value);
        }

        #region IHasDataContext

        /// <summary>
        /// Explicit implementation so IHasDataContext callers reach the WPF DataContext directly.
        /// </summary>
        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        #endregion
    }
}
