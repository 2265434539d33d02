/*
 * User control with no logic beyond loading its markup; Unity injects the container that supplies
 * its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class ProfileChanged : UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
        public ProfileChanged()
        {
            InitializeComponent();
        }
    }
}
