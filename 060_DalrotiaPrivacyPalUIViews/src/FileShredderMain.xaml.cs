using System.Windows;
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using System.Windows.Controls.Primitives;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.UI.ViewModels;

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Interaction logic for FileShredderMain.xaml
    /// </summary>
    public partial class FileShredderMain : UserControl, IHasDataContext
    {
        /// <summary>
        /// Unity calls this setter when the view is built up, which hands the container to
        /// SetDataContext.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                // SetDataContext is an extension on IHasDataContext; this page needs no custom
                // view model key.
                this.SetDataContext(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileShredderMain"/> class.
        /// </summary>
        public FileShredderMain()
        {
            InitializeComponent();

        }

    }
}
