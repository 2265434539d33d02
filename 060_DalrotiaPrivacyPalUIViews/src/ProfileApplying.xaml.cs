/*
 * User control that loads its markup; its data context comes from the Unity container injected
 * into Container.
 */
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class ProfileApplying : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
        public ProfileApplying()
        {
            InitializeComponent();
        }
    }
}
