/*
 * Code-behind for the performance board. The container injected by Unity goes to SetDataContext,
 * and ScrollToTop resets the scroll position unless navigation came from particular views.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	/// <summary>
	/// Interaction logic for PerformanceBoard.xaml
	/// </summary>
	public partial class PerformanceBoard : UserControl, IHasDataContext, ISetScrollPosition
    {
		[Dependency]
		public IUnityContainer Container
		{
			set
			{
				this.SetDataContext(value);
			}
        }

		public PerformanceBoard()
		{
			this.InitializeComponent();
		}

	    public void ScrollToTop(string previousView)
	    {
	        // A previous view whose name starts with Defragmenter, PerformanceBoardDiskOptimizer
	        // or UpgradeNow leaves the scroll where it was. Any other name scrolls home, and a
	        // null name throws.
	        if (!previousView.StartsWith("Defragmenter") && !previousView.StartsWith("PerformanceBoardDiskOptimizer") && !previousView.StartsWith("UpgradeNow"))
	        {
	            this.scrollView.ScrollToHome();
	        }
	    }
	}
}
