/*
 * Wraps one drive for the defragmenter screens as a bindable item: its identity, type, check
 * state, last defragmentation time and fragmentation results, plus display strings derived from
 * them. Setting Fragmentation recolours the indicator brush and marks the fragmentation text as
 * valid, while toggling Checked raises the separate CheckedChanged event instead of
 * PropertyChanged. Callers that change plain auto-properties must call Update, either with one
 * name or with no argument to refresh every public property. ToDriveInformation and
 * FromDriveInformation copy the same seven fields to and from the service-side record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
	public class DefragmenterDriveItem : INotifyPropertyChanged
	{
		#region Die Konstruktoren

		/// <summary>
		/// Defaults mark the drive as checked with the placeholder letter '?', which the
		/// select-drives screen leaves out when it builds the list of drives to analyze. No
		/// CheckedChanged handler can be attached yet, so setting Checked here raises nothing.
		/// </summary>
		public DefragmenterDriveItem()
		{
			Checked = true;
			Icon = string.Empty;
			Letter = '?';
			Name = string.Empty;
			Type = DefragmenterDriveItemType.Local_HDD;
			LastDefragmentation = DateTime.MinValue;
			Progressing = false;
		}

		#endregion

		#region Public methods

		public void Update(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Public properties

		public bool Checked
		{
			get { return _checked; }
			// Only CheckedChanged is raised here; a bound view that reads Checked sees the new
			// value only after Update("Checked") or Update().
			set
			{
				_checked = value;

				if (CheckedChanged != null)
					CheckedChanged(this);
			}
		}

		public string Icon { get; set; }

		public char Letter { get; set; }

		public string Name { get; set; }

		public DefragmenterDriveItemType Type { get; set; }

		public string TypeAsString
		{
			get
			{
				// Each known type fills the local or removable pattern with the HDD or SSD word;
				// any other enum value falls back to the unknown text.
				switch (Type)
				{
					case DefragmenterDriveItemType.Local_HDD:
						return
							string.Format(Localization.DefragmenterDriveTypeLocal,
								Localization.DefragmenterDriveTypeHDD);
					case DefragmenterDriveItemType.Local_SSD:
						return
							string.Format(Localization.DefragmenterDriveTypeLocal,
								Localization.DefragmenterDriveTypeSSD);
					case DefragmenterDriveItemType.Removable_HDD:
						return
							string.Format(Localization.DefragmenterDriveTypeRemovable,
								Localization.DefragmenterDriveTypeHDD);
					case DefragmenterDriveItemType.Removable_SSD:
						return
							string.Format(Localization.DefragmenterDriveTypeRemovable,
								Localization.DefragmenterDriveTypeSSD);
					default:
						return Localization.STR_UNKNOWN;
				}
			}
		}

		public DateTime LastDefragmentation { get; set; }

		public string LastDefragmentationAsString
		{
			get
			{
				// DateTime.MinValue means no recorded run and shows the never-defragmented text.
				// In the format, '/' is the culture's date separator, so the output is day, month
				// and four-digit year in that order.
				return LastDefragmentation > DateTime.MinValue
					? string.Format("{0:dd/MM/yyyy}", LastDefragmentation)
					: Localization.DefragmenterDiskNeverDefragmented;
			}
		}

		public Fragmentation Fragmentation
		{
			get { return _fragmentation; }
			set
			{
				// The flag is set before anything else, so FragmentationAsString stops returning
				// an empty string from the first assignment on.
				_isFragmentationValid = true;
				_fragmentation = value;

				// Low and middle states each get their own colour; every other state, including
				// any added later, gets the third colour.
				if (_fragmentation.FragmentationState == FragmentationState.FRAGMENTED_LOW)
				{
					FragmentationIndicatorBrush =
						(SolidColorBrush) new BrushConverter().ConvertFrom("#29b311");
				}
				else if (_fragmentation.FragmentationState == FragmentationState.FRAGMENTED_MIDDLE)
				{
					FragmentationIndicatorBrush =
						(SolidColorBrush) new BrushConverter().ConvertFrom("#ff8809");
				}
				else
				{
					FragmentationIndicatorBrush =
						(SolidColorBrush) new BrushConverter().ConvertFrom("#f62f4b");
				}

				// Only the brush is announced; bindings on Fragmentation, FragmentationAsString or
				// Statistics need a separate Update call.
				Update("FragmentationIndicatorBrush");
			}
		}

		private Fragmentation _fragmentation;

		public bool Progressing { get; set; }

		public Brush FragmentationIndicatorBrush { get; set; }

		#endregion

		#region Public Events

		public event PropertyChangedEventHandler PropertyChanged;
		public event DefragmenterDriveItemCheckedChangedHandler CheckedChanged;
		#endregion

		#region Private Variables

		private bool _checked;
		private bool _isFragmentationValid;

		#endregion

		/// <summary>
		/// A new dictionary is built on every read from the current Fragmentation, with sizes run
		/// through ToFileSize and both percentages suffixed with "%".
		/// </summary>
		public IDictionary<string, string> Statistics
		{
			get
			{
				return new Dictionary<string, string>
				{
					{Localization.DefragmenterStatisticsTotalFiles, Fragmentation.TotalFiles.ToString()},
					{Localization.DefragmenterStatisticsFragmentedFiles, Fragmentation.FragmentedFiles.ToString()},
					{Localization.DefragmenterStatisticsFilePercent, Fragmentation.FilePercent.ToString() + "%"},
					{Localization.DefragmenterStatisticsTotalFragments, Fragmentation.FragmentsTotal.ToString()},
					{Localization.DefragmenterStatisticsMaxFragments, Fragmentation.FragmentsMax.ToString()},
					{Localization.DefragmenterStatisticsAverageFragments, Fragmentation.FragmentsPerFile.ToString()},
					{Localization.DefragmenterStatisticsTotalSpace, ToFileSize(Fragmentation.TotalSpace)},
					{Localization.DefragmenterStatisticsFragmentedSpace, ToFileSize(Fragmentation.FragmentedSpace)},
					{Localization.DefragmenterStatisticsSpacePercent, Fragmentation.SpacePercent.ToString() + "%"},
				};
			}
		}

		public ICommand DetailsCommand { get; set; }

		#region Private

		protected static readonly FileSizeConverter FileSizeConverter = new FileSizeConverter();

		#endregion
		#region Helpers

		/// <summary>
		/// Uses the one shared converter with no target type or parameter and the current UI
		/// culture, and casts its result to string.
		/// </summary>
		protected static string ToFileSize(long size)
		{
			return (string) FileSizeConverter.Convert(size, null, null, CultureInfo.CurrentUICulture);
		}


		public string FragmentationAsString
		{
			get
			{
				return !_isFragmentationValid
					? ""
					: string.Format(Localization.DefragmenterFragmentationPercentage, Fragmentation.FilePercent,
						Fragmentation.SpacePercent);
			}
		}

		/// <summary>
		/// Reflection raises PropertyChanged once for each public property, including computed ones
		/// such as TypeAsString, LastDefragmentationAsString and Statistics.
		/// </summary>
		public void Update()
		{
			PropertyInfo[] properties = GetType().GetProperties();
			foreach (PropertyInfo prop in properties)
				Update(prop.Name);
		}

		internal DefragmenterDriveInformation ToDriveInformation()
		{
			return new DefragmenterDriveInformation
			{
				Fragmentation = Fragmentation,
				Icon = Icon,
				Letter = Letter,
				Name = Name,
				Type = Type,
				LastDefragmentation = LastDefragmentation,
				Checked = Checked
			};
		}

		/// <summary>
		/// Assigning Fragmentation in the initializer also sets the brush and validity flag;
		/// Checked comes last, and no CheckedChanged handler is attached at that point.
		/// </summary>
		internal static DefragmenterDriveItem FromDriveInformation(DefragmenterDriveInformation info)
		{
			return new DefragmenterDriveItem
			{
				Fragmentation = info.Fragmentation,
				Icon = info.Icon,
				Letter = info.Letter,
				Name = info.Name,
				Type = info.Type,
				LastDefragmentation = info.LastDefragmentation,
				Checked = info.Checked
			};
		}

		#endregion
	}
}
