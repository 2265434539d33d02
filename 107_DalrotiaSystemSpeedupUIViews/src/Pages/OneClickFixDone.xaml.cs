/*
 * Loads a XAML user control and passes the Unity container it is given to the shared
 * SetDataContext extension.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows.Controls;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
	/// <summary>
	/// Interaction logic for OneClickFixDone.xaml
	/// </summary>
	public partial class OneClickFixDone : UserControl, IHasDataContext
	{
		/// <summary>
		/// Write-only, so Unity fills it during build-up.
		/// </summary>
		[Dependency]
		public IUnityContainer Container { set { this.SetDataContext(value); } }



		public OneClickFixDone()
		{
			InitializeComponent();
		}
	}
}
