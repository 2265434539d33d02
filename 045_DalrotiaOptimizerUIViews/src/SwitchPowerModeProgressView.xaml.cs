/*
 * A progress view that takes its DataContext from the SystemToolsBoardViewModel registration
 * rather than one named after itself, without calling SetDataContext.
 */
using System.Windows.Controls;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class SwitchPowerModeProgressView : UserControl
	{
		public SwitchPowerModeProgressView()
		{
			InitializeComponent();
		}

		[Dependency]
		public IUnityContainer Container
		{
			set {
				DataContext = value.Resolve<object>("SystemToolsBoardViewModel");
			}
		}
	}
}
