/*
 * A settings page that, on Unity property injection, calls SetDataContext and may then replace its
 * DataContext with a named view model.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class SettingsExclusionsPage : UserControl, IHasDataContext
	{
		public SettingsExclusionsPage()
		{
			this.InitializeComponent();
		}

		[Dependency]
		public IUnityContainer Container
		{
			set {
				this.SetDataContext(value);

				// Here the key is SettingsExclusionsPageViewModel.
				string viewModelName = this.GetType().Name + "ViewModel";
				if (value.IsRegistered<object>(viewModelName))
				{
					this.DataContext = value.Resolve<object>(viewModelName);
				}
			}
		}
	}
}
