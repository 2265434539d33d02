/*
 * Builds a XAML settings page and takes its DataContext from a view model registered in Unity
 * under a fixed name.
 */
using Microsoft.Practices.Unity;
using System.Windows.Controls;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Settings.Pages
{
	/// <summary>
	/// Interaction logic for SettingsExclusionsBootPage.xaml
	/// </summary>
	public partial class SettingsExclusionsBootPage : UserControl
	{
		[Dependency]
		public IUnityContainer Container {
			set
			{
				const string settingsExclusionsPageViewModel = "SettingsExclusionsPageViewModel";

				// With no registration under that name, DataContext is left unchanged instead of
				// failing.
				if (value.IsRegistered<object>(settingsExclusionsPageViewModel))
				{
					DataContext = value.Resolve<object>(settingsExclusionsPageViewModel);
				}
			}
		}



		public SettingsExclusionsBootPage()
		{
			InitializeComponent();
		}
	}
}
