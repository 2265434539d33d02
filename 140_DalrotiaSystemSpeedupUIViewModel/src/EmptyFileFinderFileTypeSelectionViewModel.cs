/*
 * Supplies the file type page of the empty file finder: one checkbox item per known file type, all
 * checked at first. Its Back and Next commands move the main wizard to the folder selection page
 * or the scan page. Next stays disabled until at least one type is checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class EmptyFileFinderFileTypeSelectionViewModel : FileTypeSelectionViewModel
    {
        public override string Title { get; set; } = Localization.FindZeroByteFile;
        public override string SubTitle { get; set; } = Localization.FindZeroByteFileDescr;

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        protected override void InitItems()
        {
            // Each enum value becomes an item whose text comes from KnownFileType.GetDescription;
            // since every item starts checked, a user who just clicks Next scans all types.
            var items = KnownFileType.Enumerate(Enum.GetValues(typeof(Core.Common.Library.VirtualFileSystem.KnownFileTypes))).Select(v => new FileType
            {
                Text = KnownFileType.GetDescription((Core.Common.Library.VirtualFileSystem.KnownFileTypes)v),
                Type = (Core.Common.Library.VirtualFileSystem.KnownFileTypes)v,
                IsChecked = true
            });

            // Appends to the existing collection instead of replacing it.
            Items.AddRange(items);
            
        }

        public override ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    var mainViewModel = Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel;
                    mainViewModel?.SetActivePage("EmptyFileFinderFolderSelection");
                });
            }
        }

        public override ICommand NextCommand
        {
            get
            {
                return GetCommand("NextCommand", () =>
                {
                    var mainViewModel = Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel;
                    mainViewModel?.SetActivePage("EmptyFileFinderScan");

                    MixpanelHelper.SendClickEvent(MixpanelService, "empty file finder scan click");
                }, () =>
                {
                    // Null Items, or items that are all unchecked, keep Next disabled, because the
                    // scan needs at least one type.
                    return Items != null && Items.Any(i => i.IsChecked);
                });
            }
        }

    }
}
