/*
 * Initializes a XAML view and relies on Unity property injection to pass in the container for
 * SetDataContext.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using System.Windows.Controls;
using Microsoft.Practices.Unity;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
	/// <summary>
	/// Interaction logic for OneClickFixResults.xaml
	/// </summary>
	public partial class OneClickFixResults : UserControl, IHasDataContext
	{

		/// <summary>
		/// Setter only; invoked by Unity during resolution.
		/// </summary>
		[Dependency]
		public IUnityContainer Container { set { this.SetDataContext(value); } }



		public OneClickFixResults()
		{
			InitializeComponent();
		}
	}
}
