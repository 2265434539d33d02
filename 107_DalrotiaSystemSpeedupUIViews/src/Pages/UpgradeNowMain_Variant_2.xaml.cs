/*
 * Another XAML layout over the same base, so it shares the UpgradeNowMainViewModel resolved by
 * UpgradeNowMainBase and differs only in markup.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Unity;
using System.Windows.Controls;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
	/// <summary>
	/// Logique d'interaction pour UpgradeNowMain_Variant_2.xaml
	/// </summary>
	public partial class UpgradeNowMain_Variant_2 : UpgradeNowMainBase
	{
		public UpgradeNowMain_Variant_2()
		{
			InitializeComponent();
		}
	}
}
