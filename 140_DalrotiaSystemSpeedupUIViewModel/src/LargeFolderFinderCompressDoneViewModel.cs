/*
 * Done page shown after the large folder finder compresses or uncompresses items. The caller sets
 * ItemsUpdated, SavedSize and ShouldCompress. OnShowView turns them into the subtitle and clears
 * the counters, and DoneCommand returns to the results page.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Unity;
using System.Globalization;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LargeFolderFinderCompressDoneViewModel : DonePageViewModel, IViewModelEvents
    {
		public long ItemsUpdated { get; set; } = 0;

        public long SavedSize { get; set; } = 0;

        public bool ShouldCompress { get; set; } = false;

		public override string DoneTitle { get; set; } = Localization.LargeFileFinderDoneTitle;
        public override string DoneSubTitle { get; set; } = string.Empty;

        public override ICommand DoneCommand
        {
            get
            {
                // If the named registration resolves to another type, the command does nothing.
                return GetCommand("DoneCommand", () =>
                {
                    var LargeFolderFinderMainViewModel = Container.Resolve<object>("LargeFolderFinderMainViewModel") as LargeFolderFinderMainViewModel;
                    LargeFolderFinderMainViewModel?.SetActivePage("LargeFolderFinderResults");
                });
            }
        }
		
		public void OnHideView()
		{ }

		public bool OnShowView()
		{
            var converter = new FileSizeConverter();
            // Chooses the compressed singular or plural text with the saved size, or the
            // uncompressed singular or plural text. A count of 0 takes the plural form. For
            // example, 3 compressed items give the plural text with 3 and the formatted size.
            if (ShouldCompress && ItemsUpdated == 1)
            {
                DoneSubTitle = string.Format(Localization.LargeFolderFinderItemWasCompressed, (string)converter.Convert(SavedSize, null, null, CultureInfo.CurrentUICulture));
            }
            else if (ShouldCompress)
            {
                DoneSubTitle = string.Format(Localization.LargeFolderFinderItemsWereCompressed, ItemsUpdated, (string)converter.Convert(SavedSize, null, null, CultureInfo.CurrentUICulture));
            }
            else if (!ShouldCompress && ItemsUpdated == 1)
            {
                DoneSubTitle = Localization.LargeFolderFinderItemWasUncompressed;
            }
            else
            {
                DoneSubTitle = string.Format(Localization.LargeFolderFinderItemsWereUncompressed, ItemsUpdated);
            }

            // DoneSubTitle is a plain auto-property, so the change is announced here.
            Update(nameof(DoneSubTitle));
            // The counters are cleared, so the next showing needs fresh values. ShouldCompress
            // keeps its last value.
            ItemsUpdated = 0;
            SavedSize = 0;

			return true;
		}
	}
}
