/*
 * Code-behind for the maintenance board. Unity injects a container that the setter hands to
 * SetDataContext, and ScrollToTop decides whether returning from another view resets the scroll
 * position.
 */
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	/// <summary>
	/// Interaction logic for MaintenanceBoard.xaml
	/// </summary>
	public partial class MaintenanceBoard : UserControl, IHasDataContext, ISetScrollPosition
    {
		[Dependency]
		public IUnityContainer Container
		{
			set
			{
				this.SetDataContext(value);
			}
        }

		public MaintenanceBoard()
		{
			this.InitializeComponent();
		}

	    public void ScrollToTop(string previousView)
	    {
	        // Coming back from a view whose name starts with SmartStatus, DriverList or UpgradeNow
	        // keeps the scroll offset. previousView must not be null.
	        if (!previousView.StartsWith("SmartStatus") && !previousView.StartsWith("DriverList") && !previousView.StartsWith("UpgradeNow"))
	        {
	            this.scrollView.ScrollToHome();
	        }
        }
	}
}
