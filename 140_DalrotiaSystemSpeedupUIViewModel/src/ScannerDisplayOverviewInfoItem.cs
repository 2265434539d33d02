/*
 * Wraps one category/subcategory summary row of a scan-results overview and derives its totals and
 * checked figures from a shared collection of detail items. The constructor copies the row fields
 * and keeps the details object. Every computed property casts that object to an
 * ObservableCollection of ScannerDisplayItemDetailResponse and filters it by matching Category and
 * Subcategory. Figures are recomputed on each read, so callers change detail Checked flags and
 * then call Update with a property name to make bindings fetch them again.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;

	using Dalrotia.SystemSpeedup.Core.Services.Interface;

	internal class ScannerDisplayOverviewInfoItem : ScannerDisplayOverviewResponse, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared with the other rows, held as object and cast to the detail collection on each
		/// use.
		/// </summary>
		private readonly object itemDetails;
		public object Checked { get; set; }

		public object Command { get; set; }

		public ScannerDisplayOverviewInfoItem(ScannerDisplayOverviewResponse data, object details)
		{
			this.Subcategory = data.Subcategory;
			this.Category = data.Category;
			this.ItemCount = data.ItemCount;
			this.ItemSize = data.ItemSize;
			// New rows start checked whatever their details' flags are.
			this.Checked = true;
			this.itemDetails = details;
		}

		public object ItemTotalCount
		{
			get
			{
				return (from item
						   in (ObservableCollection<ScannerDisplayItemDetailResponse>)this.itemDetails
						where item.Category.Equals(this.Category) && item.Subcategory.Equals(this.Subcategory)
						select item).Count();
			}
		}

		/// <summary>
		/// Counts only matching details whose Checked unboxes to true, and yields 0 when there is
		/// no details collection.
		/// </summary>
		public object ItemCheckedCount
		{
			get
			{
				if (this.itemDetails != null)
				{
					int count = 0;
					ObservableCollection<ScannerDisplayItemDetailResponse> items = (ObservableCollection<ScannerDisplayItemDetailResponse>)this.itemDetails;
					for (int i = 0; i < items.Count; i++)
					{
						if (items[i].Category.Equals(this.Category) && items[i].Subcategory.Equals(this.Subcategory) && (bool)items[i].Checked)
						{
							count++;
						}
					}

					return count;
				}

				return 0;
			}
		}

		/// <summary>
		/// Sums Size over checked matching details as a long, so checked sizes 100 and 250 give
		/// 350.
		/// </summary>
		public object ItemCheckedSize
		{
			get
			{
				if (this.itemDetails != null)
				{
					long size = 0L;
					ObservableCollection<ScannerDisplayItemDetailResponse> items = (ObservableCollection<ScannerDisplayItemDetailResponse>)this.itemDetails;
					for (int i = 0; i < items.Count; i++)
					{
						if (items[i].Category.Equals(this.Category) && items[i].Subcategory.Equals(this.Subcategory) && (bool)items[i].Checked)
						{
							size += items[i].Size;
						}
					}

					return size;
				}

				return 0;
			}
		}

		public object CategoryText
		{
			get
			{
				return LocalizationHelper.TextFromId((string)this.Category);
			}
		}

		public object SubcategoryText
		{
			get
			{
				return LocalizationHelper.TextFromId((string)this.Subcategory);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the given name only when a handler is attached.
		/// </summary>
		public void Update(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Applies one flag to every detail in this row's category and subcategory, then to the row
		/// itself, without raising any change notification.
		/// </summary>
		public void ResetItemChecked(bool value)
		{
			ObservableCollection<ScannerDisplayItemDetailResponse> items = (ObservableCollection<ScannerDisplayItemDetailResponse>)this.itemDetails;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Category.Equals(this.Category) && items[i].Subcategory.Equals(this.Subcategory))
				{
					items[i].Checked = value;
				}
			}

			this.Checked = value;
		}
	}
}
