/*
 * Sets up a XAML results view that gets its container by Unity injection, and turns a left click
 * on ProMorePanel into the badge's command.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using System.Windows.Input;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
	/// <summary>
	/// Interaction logic for OneClickFixResultsOverview.xaml
	/// </summary>
	public partial class OneClickFixResultsOverview : UserControl, IHasDataContext
	{

		[Dependency]
		public IUnityContainer Container { set { this.SetDataContext(value); } }



		public OneClickFixResultsOverview()
		{
			InitializeComponent();
			// Hooked after InitializeComponent, because ProMorePanel is only assigned once the
			// XAML loads.
			ProMorePanel.MouseLeftButtonDown += ProMorePanelOnMouseLeftButtonDown;
		}

		private void ProMorePanelOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ProMorePanel.IsVisible)
			{
				// Skips a missing badge or command and passes no parameter.
				ProMoreCleaningProBadge?.Command?.Execute(null);
			}
		}
	}
}
