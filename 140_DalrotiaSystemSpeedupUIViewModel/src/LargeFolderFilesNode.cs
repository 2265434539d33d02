/*
 * Represents the loose files that sit directly in a parent folder as one pseudo-node beside its
 * subfolders. The second constructor takes its count, size and share from the parent.
 * UpdateSubItems later fetches the actual file list once, on a background task, and hands each
 * file to the UI dispatcher, largest first.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.SystemSpeedup.UI.Resources.Text;


namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LargeFolderFilesNode : LargeFolder
	{
		public LargeFolderFilesNode(LargeFolderInfo fileItem, LargeFolder parentFolder) : base(fileItem, parentFolder) { }
		public LargeFolderFilesNode(long fileId, LargeFolder parentFolder, uint nonRecursiveFileCount) : base(fileId, parentFolder)
		{
			UncFullPath = FilesNodeString;
			LastPath = FilesNodeString;
			IsContextMenuDisabled = true;
			FileCount = nonRecursiveFileCount;
			Size = parentFolder.FilesSize;

			// Share of the parent taken by its direct files: for a 200-byte parent holding 50
			// bytes of files this gives 0.25. An empty parent gives 0 rather than a NaN from 0/0.
			SizePercentage = (parentFolder.Size > 0) ? (float)parentFolder.FilesSize / (float)parentFolder.Size : 0;
			SubItems = new ObservableCollection<LargeFolder>() {null /*adding dummy so that the right margin is correctly set*/};
		}
		private bool _subItemsInitialized = false;
		public override void UpdateSubItems()
		{
			if (_subItemsInitialized) {
				return;
			}
			// Set before the task starts, so repeated calls never launch a second fetch; it stays
			// set even if the fetch fails, so there is no retry.
			_subItemsInitialized = true;
			TaskFactory.Start("UpdateSubItems", () => {
				var folderSizeresponse = LargeFolderFinderService.GetFilesOfFolder(new LargeFolderFinderGetItemInfoArgs()
				{
					ItemIdWithDriveId = Id
				});
				if (folderSizeresponse.Response == EResponse.Done && folderSizeresponse.Files != null) {

					// Synchronous Invoke removes the null placeholder before any of the queued Add
					// calls below can run.
					System.Windows.Application.Current.Dispatcher.Invoke(() => {
						SubItems.Clear();
					});
					foreach (var f in folderSizeresponse.Files.OrderByDescending(f => f.RecursiveSize)) {
						var localFileInfo = f;
						// Each file is queued at Background priority and added separately, so a
						// large list fills in without blocking input, still in descending size
						// order.
						System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => {
							SubItems.Add(new LargeFolder(localFileInfo, this));
						}));
					}
				}
			});
		}
		public static string FilesNodeString = "<" + Localization.LargeFolderFinderFilesColumn + ">";
	}
}
