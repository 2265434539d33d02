/*
 * Sets up the duplicate finder's folder-selection step by giving the inherited
 * FolderSelectionViewModel a title, a subtitle and an icon. It also turns off preselection of
 * drive C. The icon is looked up as an application resource when the instance is created, and
 * FindResource throws if "imgFolders" is missing.
 */
using Dalrotia.Optimizer.Common.Tools.Files.DuplicateFileFinder.Enums;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools.Features.DuplicateFinder
{
    public class DuplicateFinderFolderSelectionViewModel : FolderSelectionViewModel<IDuplicateFileFinderServiceClient, DuplicateFinderMainViewModel>, IViewModelEvents
    {
        
        protected override bool PreselectDrive_C => false;
        
        public override string Title { get; set; } = Localization.DuplicateFinderTitle;
        public override string SubTitle { get; set; } = Localization.DuplicateFinderDesc;

        public override Canvas Icon { get; set; } = (Canvas)Application.Current.FindResource("imgFolders");
    }
}
