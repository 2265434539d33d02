/*
 * A settings page that lets the injected Unity container determine its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class SettingsScannerPage : UserControl, IHasDataContext
	{
		[Dependency]
		public IUnityContainer Container
		{
			set {
				this.SetDataContext(value);

				// GetType() gives the runtime type, so a subclass would look up its own view model
				// name.
				string viewModelName = this.GetType().Name + "ViewModel";
				if (value.IsRegistered<object>(viewModelName))
				{
					this.DataContext = value.Resolve<object>(viewModelName);
				}
			}
		}

		public SettingsScannerPage()
		{
			this.InitializeComponent();
		}
	}
}
