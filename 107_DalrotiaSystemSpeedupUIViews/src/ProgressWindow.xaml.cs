using System.Windows;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// A template progress window
    /// </summary>
    public partial class ProgressWindow : IShow, IHasDataContext, IHasOwner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new ProgressWindow
        /// </summary>
        public ProgressWindow()
        {
            // The container setter below depends on the named parts created here.
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The IUnityContainer property
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            // There is no getter; injecting the container only sets the data context through the
            // SetDataContext extension.
            set { this.SetDataContext(value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets window owner
        /// </summary>
        /// <param name="owner">The owner</param>
        public void SetOwner(object owner)
        {
            // Anything other than a Window clears the owner.
            Owner = owner as Window;
        }

        #endregion Methods
    }
}
