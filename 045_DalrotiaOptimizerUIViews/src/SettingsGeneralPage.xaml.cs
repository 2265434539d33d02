/*
 * A settings page whose injected container sets its data context, preferring a view model named
 * after its type, and which scrolls back to the top each time it becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class SettingsGeneralPage : UserControl, IHasDataContext
	{
		[Dependency]
		public IUnityContainer Container
		{
			set {
				this.SetDataContext(value);

				string viewModelName = this.GetType().Name + "ViewModel";
				if (value.IsRegistered<object>(viewModelName))
				{
					this.DataContext = value.Resolve<object>(viewModelName);
				}
			}
		}

		public SettingsGeneralPage()
		{
			this.InitializeComponent();
			IsVisibleChanged += this.IsVisibleChangedHandler;
		}

		private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			// NewValue is the boxed new IsVisible value; hiding the page does nothing.
			if ((bool)e.NewValue)
			{
				ScrollViewer.ScrollToTop();
			}
		}
	}
}
