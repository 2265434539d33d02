/*
 * Holds the display state of one scanner in a list: selection, enabled, scanned and optimization
 * flags, plus counters and icon values bound by a view. Most flag setters raise PropertyChanged
 * through Update, and some also signal derived names such as CheckboxVisible. Checked only accepts
 * writes while Enabled is true, so Reset sets Enabled before Checked, and the constructor runs
 * Reset before applying the active flag.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	using System;
	using System.ComponentModel;

	internal class ScannerInfo : INotifyPropertyChanged
	{
		private bool _check = false;
		private bool _enabled;
		private bool _scanned = false;
		private bool _optimized = false;
		private bool _notoptimized = false;
		private bool _visible;

		private object _textIcon;
		private object _textIconColor;

		public object Name { get; set; }

		public string ScannerName { get; private set; }

		public object DetailsTitle { get; set; }

		public object TotalCount { get; set; }

		public object CheckedCount { get; set; }

		public object TotalSize { get; set; }

		public object CheckedSize { get; set; }

		public object TotalSolved { get; set; }

		public object TotalSizeSolved { get; set; }

		public object IconCommand { get; set; }

		public object TextIcon
		{
			get
			{
				return this._textIcon;
			}

			set
			{
				this._textIcon = value;
				this.Update("TextIcon");
			}

		}

		public object TextIconColor
		{
			get
			{
				return this._textIconColor;
			}

			set
			{
				this._textIconColor = value;
				this.Update("TextIconColor");
			}

		}

		public object TextIconHoverColor { get; set; }

		public ScannerInfo(string name, bool active)
		{
			// Runs first so that Enabled is true, since the false default of _enabled would turn
			// the Checked assignment below into a no-op. No handler can be attached yet, so these
			// writes raise no events.
			this.Reset(false);
			this.ScannerName = name;
			this.Checked = active;
			this.Name = name + "Cleaner";           //String resource id:   <SystemCleaner>Cleaner
			this.DetailsTitle = name + "CleanerResultsTitle";       //String resource id:   SystemCleanerResultsTitle
		}

		public bool Visible
		{
			get
			{
				return this._visible;
			}

			set
			{
				this._visible = value;
				this.Update("Visible");
			}
		}

		public bool Enabled
		{
			get
			{
				return this._enabled;
			}

			set
			{
				this._enabled = value;
				this.Update("Enabled");
			}
		}

		public bool Checked
		{
			get
			{
				return this._check;
			}

			set
			{
				// While the scanner is disabled, assignments are dropped and no notification is
				// sent. Accepted writes also signal CurrentCount and CurrentSize to bindings.
				if (this.Enabled)
				{
					this._check = value;
					this.Update("Checked");
					this.Update("CurrentCount");
					this.Update("CurrentSize");
				}
			}
		}

		public bool Scanned
		{
			get
			{
				return this._scanned;
			}

			set
			{
				this._scanned = value;
				this.Update("Scanned");
			}
		}

		public bool Optimized
		{
			get
			{
				return this._optimized;
			}

			set
			{
				this._optimized = value;
				this.Update("Optimized");
				this.Update("CheckboxVisible");
			}
		}

		public bool NotOptimized
		{
			get
			{
				return this._notoptimized;
			}

			set
			{
				this._notoptimized = value;
				this.Update("NotOptimized");
				this.Update("CheckboxVisible");
			}
		}

		public bool CheckboxVisible
		{
			get
			{
				// True only while neither outcome flag is set. It has no setter, so the Optimized
				// and NotOptimized setters raise its notification.
				return !this._optimized && !this._notoptimized;
			}
		}

		public string Caption
		{
			get
			{
                // Looks up the text for Name, so scanner "System" gives id "SystemCleaner". It
                // raises no notification when Name changes.
                return LocalizationHelper.TextFromId((string)this.Name);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void Update(string propertyName)
		{
			if (null != this.PropertyChanged)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public void Reset(bool isChecked)
		{
			this.Scanned = false;
			this.Optimized = false;
			// Must come before Checked, which ignores writes while disabled.
			this.Enabled = true;
			this.Checked = isChecked;
			this.TotalCount = 0;
			this.CheckedCount = 0;
			this.TotalSize = 0L;
			this.CheckedSize = 0L;
			this.TotalSolved = 0;
			this.TotalSizeSolved = 0L;
			this.NotOptimized = false;
		}
	}
}
