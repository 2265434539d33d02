/*
 * User control that only loads its markup; the injected Unity container supplies its data context
 * through Container.
 */
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class ProfileChooser : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
        public ProfileChooser()
        {
            InitializeComponent();
        }
    }
}
