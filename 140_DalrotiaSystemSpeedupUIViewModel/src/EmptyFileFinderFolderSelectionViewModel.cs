/*
 * Configures the shared folder selection page for the empty file finder. It binds the page to the
 * empty file finder service client and main view model types and preselects drive C. It uses the
 * same title and subtitle as the file type page and takes a folders icon from application
 * resources.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class EmptyFileFinderFolderSelectionViewModel : FolderSelectionViewModel<Core.Services.Interface.IEmptyFileFinderServiceClient, EmptyFileFinderMainViewModel>, IViewModelEvents
    {
        protected override bool PreselectDrive_C => true;
        public override string Title { get; set; } = Localization.FindZeroByteFile;
        public override string SubTitle { get; set; } = Localization.FindZeroByteFileDescr;
        public override Canvas Icon { get; set; } = (Canvas)Application.Current.FindResource("imgFolders");

    }
}
