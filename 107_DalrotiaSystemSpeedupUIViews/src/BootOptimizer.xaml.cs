// Code-behind of the startup-boost tab's page (see BootOptimizer.xaml); its data context is "BootOptimizerViewModel".
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BootOptimizer : System.Windows.Controls.UserControl, IHasDataContext
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => UnityResolutionExtensions.SetDataContext(this, value);
        }

        public BootOptimizer()
        {
            InitializeComponent();
        }

        object IHasDataContext.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
