/*
 * Configures the large-folder finder's folder-selection page: drive C preselected, only drives
 * listed by default, and localized title, subtitle, scan button and an icon looked up in
 * application resources when the view model is created.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Resources.Text;


namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LargeFolderFinderFolderSelectionViewModel : FolderSelectionViewModel<ILargeFolderFinderServiceClient, LargeFolderFinderMainViewModel>
	{
		protected override bool PreselectDrive_C => true;
		protected override bool OnlyShowDrivesByDefault => true;
		public override string Title { get; set; } = Localization.ExploreLargeFolders;
		public override string SubTitle { get; set; } = Localization.ExploreLargeFoldersDescr;
		public override Canvas Icon { get; set; } = (Canvas)Application.Current.FindResource("imgFolderSearch");
		public override string NextButtonText { get; set; } = Localization.Scan;
	}
}
