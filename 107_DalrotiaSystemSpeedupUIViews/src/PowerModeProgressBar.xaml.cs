/*
 * Progress-bar view whose data context is the object that Unity resolves under the name
 * "EnergyBoardViewModel" once the container is injected.
 */
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class PowerModeProgressBar : UserControl
    {
        [Dependency]
        public IUnityContainer Container
        {
            set => DataContext = value.Resolve<object>("EnergyBoardViewModel");
        }

        public PowerModeProgressBar()
        {
            InitializeComponent();
        }
    }
}
