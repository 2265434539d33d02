/*
 * Fills the startup-guard popup with up to three entries for newly found startup items. Each entry
 * is a real item with its caption and icon, or a stub placeholder. The description line is
 * reformatted each time StartupItemsCount changes. SetChanges sets the count last to the full
 * total, so the text reports every item, not only the displayed ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Prism.Commands;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class StartupGuardDisplayItem
	{
		public string Caption { get; set; }
		public byte[] Icon { get; set; }
		public bool IsItemStub { get; set; }
        public int StubWidth { get; set; }
        public int BottomLineWidth { get; set; }
	}

	public class StartupGuardWindowViewModel : PopupBaseViewModel
	{
		private int _startupItemsCount;
        private const int MaxItems = 3;

		protected override PopupDialogType GetPopupDialogType()
		{
			return PopupDialogType.StartupGuard;
		}

		public string Name
		{
			get { return "StartupGuardPopup"; }
		}

		public List<PopupTextItem> PopupTextItems { get { return _popupTextItems; } }

		public string ActionButtonText { get { return Localization.StartupGuardButtonText; } }

		public ObservableCollection<StartupGuardDisplayItem> StartupItems { get; set; }

		public int StartupItemsCount
		{
			get { return _startupItemsCount; }
			set
			{
				_startupItemsCount = value;
				_popupTextItems[0].Text = string.Format(Localization.StartupGuardDescription, StartupItemsCount).Replace("\\n", "\r\n");
			}
		}

        /// <summary>
        /// Indexed by the number of entries already added, so it has exactly MaxItems entries.
        /// Adding a fourth entry would go out of range.
        /// </summary>
        private static readonly int[] ItemBottomLineWidths = {165, 145, 95 };

		public int BaseWidth
		{
			get
			{
				// Two-digit counts get the wider 27 instead of 20.
				return StartupItemsCount >= 10 ? 27 : 20;
			}
		}

		protected override void OnContainerSet()
		{
			base.OnContainerSet();
			NotifyMixpanelFeatureUsed(FeatureUsedFeature.SystemSpeedupStartupGuardPopup);
		}

		private List<PopupTextItem> _popupTextItems = new List<PopupTextItem>(
			new[]
			{
				CreateNormalTextItem("NormalText", ""),
			});

		/// <summary>
		/// Always leaves exactly three entries. For example, five items with showDetails true give
		/// three real entries, after which the count becomes 5. A null items gives stubs of width
		/// 80, 60 and 80, and the first is then set to 60. With showDetails false, three stubs are
		/// shown, but the count is still the full total.
		/// </summary>
		public void SetChanges(IEnumerable<BootWatchItem> items, bool showDetails)
		{
			if(StartupItems == null)
			{
				StartupItems = new ObservableCollection<StartupGuardDisplayItem>();
			}
			else
			{
				StartupItems.Clear();
			}

			StartupItemsCount = 0;
			if(items != null & showDetails)
			{
				foreach(var item in items.Where(i => i != null))
				{
					StartupItems.Add(new StartupGuardDisplayItem { Caption = item.Name, Icon = ShellIcon.GetIconBitmapBits(item.Path, 72), IsItemStub = false, BottomLineWidth = ItemBottomLineWidths[StartupItems.Count] });
					StartupItemsCount++;

					if(StartupItemsCount == MaxItems)
					{
						break;
					}
				}
			}

			if(StartupItemsCount < MaxItems)
			{
				for(int i = StartupItemsCount; i <= 2; i++)
				{
                    StartupItems.Add(new StartupGuardDisplayItem { IsItemStub = true , StubWidth = 80 - 20 * (i % 2), BottomLineWidth =  ItemBottomLineWidths[StartupItems.Count] });
				}
			}

			if(items != null)
			{
				// Count() includes null entries, which the display loop skips.
				StartupItemsCount = items.Count();
			}
			else
			{
				StartupItems[0].StubWidth = 60; // the length of the message displayed.
			}
		}
	}
}
