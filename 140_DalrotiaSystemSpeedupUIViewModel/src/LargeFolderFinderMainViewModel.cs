/*
 * Main view model of the large-folder finder wizard. It sets its name and the fixed page sequence:
 * folder selection, scan, results, clean and done, followed by the compress and compress-done
 * pages.
 */
using System.Collections.Generic;
using System.Windows;
using Dalrotia.SystemSpeedup.UI.Resources;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LargeFolderFinderMainViewModel : FileFinderMainViewModel
	{
		public LargeFolderFinderMainViewModel()
		{
			Name = "LargeFolderFinder";
		}
		/// <summary>
		/// A new list is built on every read, so changes made to a returned list are not kept.
		/// </summary>
		protected override List<string> _pagesInOrder => new List<string>()
			{
				"LargeFolderFinderFolderSelection",
				"LargeFolderFinderScan",
				"LargeFolderFinderResults",
				"LargeFolderFinderClean",
				"LargeFolderFinderDone",
				"LargeFolderFinderCompress",
				"LargeFolderFinderCompressDone"
			};
		/// <summary>
		/// The scan page is given as the type-selection page for this finder.
		/// </summary>
		protected override string TypeSelectionPageName => "LargeFolderFinderScan";
	}
}
