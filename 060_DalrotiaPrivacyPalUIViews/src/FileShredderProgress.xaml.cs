#region Using Directives

using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;
#endregion

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for FileShredderProgress.xaml
    /// </summary>
    public partial class FileShredderProgress : UserControl, IHasDataContext
    {
        /// <summary>
        /// Injected by Unity after the constructor runs, so bindings resolve only once the
        /// container is set.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // Resolution is delegated to SetDataContext, shared with the other pages.
                this.SetDataContext(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileShredderProgress"/> class.
        /// </summary>
        public FileShredderProgress()
        {
            InitializeComponent();
        }
    }
}
