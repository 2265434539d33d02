/*
 * Sets up its data context from the injected Unity container and resets its scroll position to the
 * top whenever it is shown again.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class SettingsPowerSchemesPage : UserControl, IHasDataContext
	{
		[Dependency]
		public IUnityContainer Container
		{
			set {
				this.SetDataContext(value);

				string viewModelName = this.GetType().Name + "ViewModel";
				// If SettingsPowerSchemesPageViewModel isn't registered, the DataContext left by
				// SetDataContext is kept; otherwise the resolved object replaces it.
				if (value.IsRegistered<object>(viewModelName))
				{
					this.DataContext = value.Resolve<object>(viewModelName);
				}
			}
		}

		public SettingsPowerSchemesPage()
		{
			this.InitializeComponent();
			IsVisibleChanged += this.IsVisibleChangedHandler;
		}

		private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				ScrollViewer.ScrollToTop();
			}
		}
	}
}
