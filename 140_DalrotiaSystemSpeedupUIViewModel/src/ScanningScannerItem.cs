/*
 * Holds the view state of one scanner during scanning, along with the user's choice of whether it
 * takes part. The checked state is read from settings on first use, cached, and written back on
 * each accepted change. Checking is refused while the licensed feature is off, in which case
 * ProBadgeCommand runs, or while the defragmenter reports that it is running. Accepted changes
 * raise OnIsCheckedChanged, the icon command raises OnDetailsClicked, and the scanner services are
 * resolved lazily from the Unity container under the scanner's name.
 */
using System;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using System.Globalization;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public delegate void ScanningScannerIsCheckedEventHandler(object sender);
    public delegate void ScanningScannerDetailsClickHandler(object sender);

    public class ScanningScannerItem : ScannerListItem
    {
        [Dependency]
        public IUnityContainer Container { get; set; }
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }
        [Dependency]
        public IDefragmenterServiceClient DefragmenterService { get; set; }
        [Dependency]
        public IMessageBox MessageBox { get; set; }

        public event ScanningScannerIsCheckedEventHandler OnIsCheckedChanged;
        public event ScanningScannerDetailsClickHandler OnDetailsClicked;

        private IScannerServiceClient _service;
        private ICleanerItemsServiceClient _items;
        private string _scannerName;
        /// <summary>
        /// Null means the setting has not been read yet, and the IsChecked getter fills it on first
        /// access.
        /// </summary>
        private bool? _isChecked = null;
        public ScanningScannerItem(CleanerInfoItem scanner) : base(scanner)
        {
        }


        protected override string FormatText(string formatStr)
        {
            // A skipped scanner that found nothing shows no text at all.
            if (Skipped && TotalCount == 0) return String.Empty;
            FileSizeConverter fileSizeConverter = new FileSizeConverter();

            var checkedSizeStr = (string)fileSizeConverter.Convert(CheckedSize, null, null, CultureInfo.InvariantCulture);
            var totalSizeStr = (string)fileSizeConverter.Convert(TotalSize, null, null, CultureInfo.InvariantCulture);

            // The placeholders are {0} the checked size text, {1} the total size text, {2} the
            // checked count and {3} the total count.
            return String.Format(formatStr, checkedSizeStr, totalSizeStr, CheckedCount, TotalCount);
        }

        public string Name { get { return ScannerItem.Name; } }

        public IScannerServiceClient Service
        {
            get
            {
                // The service is resolved once and cached; while the container is missing or has
                // no registration under the scanner name, this returns null and checks again on
                // the next read.
                if (_service == null
                    && Container != null
                    && Container.IsRegistered<IScannerServiceClient>(ScannerItem.Name))
                    _service = Container.Resolve<IScannerServiceClient>(ScannerItem.Name);

                return _service;
            }
        }


        public ICleanerItemsServiceClient Items
        {
            get
            {
                if (_items == null
                    && Container != null
                    && Container.IsRegistered<ICleanerItemsServiceClient>(ScannerItem.Name))
                    _items = Container.Resolve<ICleanerItemsServiceClient>(ScannerItem.Name);

                return _items;
            }
        }

        public string ScannerName
        {
            get
            {
                if (_scannerName == null && Container != null)
                {
                    if ("Defrag".Equals(ScannerItem.Name)
                        && " ".Equals(ScannerItem.IssuesFormat))
                        _scannerName = Localization.SSDMaintenance;
                    else
                        _scannerName = LocalizationHelper.TextFromId(ScannerItem.Name + "Cleaner");
                }
                return _scannerName;
            }
        }

        private bool BlockDefrag(bool showMessage)
        {
            // Only the scanner named Defrag can be blocked.
            if (!"Defrag".Equals(ScannerItem.Name)) return false;

            // Do not scan/clean if defrag is running
            var response = DefragmenterService.GetStatus();
            // Only a RunningError status refuses the check, and showMessage decides whether the
            // user is warned first.
            if (response.Response == EResponse.RunningError)
            {
                if (showMessage)
                {
                    MessageBox.Show(
                        CustomTextHelper.GetDefragmenterIsRunningText(response.Requester),
                        Localization.QuaneTo,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                    );
                }
                return true;
            }
            return false;
        }

        protected virtual bool ReadIsChecked()
        {
            // Reads section Scanner with the key name plus Selected (Defrag reads DefragSelected),
            // falling back to 1 or 0 from DefaultChecked; only the exact value 1 counts as
            // checked.
            var result = SettingsService.GetValue(new SettingsGetArgs
            {
                Section = "Scanner",
                Key = ScannerItem.Name + "Selected",
                Default = ScannerItem.DefaultChecked ? "1" : "0"
            });
            return result.Value == "1";
        }

        protected virtual void WriteIsChecked(bool value)
        {
            SettingsService.SetValue(new SettingsSetArgs
            {
                Section = "Scanner",
                Key = ScannerItem.Name + "Selected",
                Value = value ? "1" : "0"
            });
        }

        public long CheckedStatistic
        {
            get
            {
                if (!IsChecked) return 0;
                return CheckedCount;
            }
        }

        public bool IsChecked
        {
            get
            {
                // A disabled feature reads as unchecked without touching settings or the cache.
                if (!IsFeatureEnabled) return false;
                if (_isChecked == null)
                {
                    _isChecked = ReadIsChecked();
                    // If defrag is running at the first read, the cache becomes false in memory
                    // only, with no warning, and the stored setting is left unchanged.
                    if (BlockDefrag(false))
                        _isChecked = false;
                }

                return _isChecked.GetValueOrDefault() && _isChecked != null;
            }
            set
            {
                if (value && !IsFeatureEnabled)
                {
                    // Checking a disabled feature runs the pro badge command when it can execute,
                    // writes nothing, and re-reports IsChecked so the view shows the getter's
                    // false again.
                    if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                        ProBadgeCommand.Execute(null);
                    Update("IsChecked");
                    return;
                }
                if (value && BlockDefrag(true))
                {
                    Update("IsChecked");
                    return;
                }

                // Unchecking skips both guards above, so it is always written.
                WriteIsChecked(value);
                // The first assignment counts as a change even when it matches the stored value,
                // because the cache was still null.
                var changed = _isChecked.GetValueOrDefault() != value || _isChecked == null;
                _isChecked = value;

                // The event and the IsChecked and CheckedStatistic reports happen only when the
                // value changed and at least one handler is attached.
                if (changed && OnIsCheckedChanged != null)
                {
                    OnIsCheckedChanged(this);
                    Update("IsChecked");
                    Update("CheckedStatistic");
                }
            }
        }

        public System.Windows.Input.ICommand IconCommand
        {
            get
            {
                // Each read builds a new command, which raises OnDetailsClicked only while
                // IconVisible is true and a handler is attached.
                return new DelegateCommand(() =>
                {
                   if(IconVisible && (OnDetailsClicked != null))
                       OnDetailsClicked(this);
                });
            }
        }

        public virtual bool IsFeatureEnabled
        {
            get
            {
                // During a scan, any shown icon other than this glyph makes the item count as
                // enabled regardless of license.
                if (Scanning && !String.IsNullOrWhiteSpace(TextIcon) && TextIcon != "\uE022")
                    return true;

                // After that shortcut, the rule matches OptimizingScannerItem: a repair service
                // must be registered under the name, and the first LicenseFeature member starting
                // with the name plus CleanerOptimize must be licensed.
                if (!Container.IsRegistered<IRepairServiceClient>(Name)) return false;
                var feature = Enum.GetValues(typeof(LicenseFeature)).Cast<object>().Where(item => item.ToString().StartsWith(Name + "CleanerOptimize")).Cast<LicenseFeature>().FirstOrDefault();
     
                return feature != default(LicenseFeature) && LicenseCache.GetFeature(new LicenseFeatureArgs { Feature = feature }).Available == LicenseFeatureAvailable.Enabled;
            }
        }
        public bool CheckboxVisible { get { return !Scanning; } }

        public bool Scanning { get; set; }
        public bool Dirty { get; set; }
        public bool Skipped { get; set; }
        /// <summary>
        /// Clears counts, sizes and the Scanning, Dirty and Skipped flags, then calls Update with
        /// no name; the checked choice is kept.
        /// </summary>
        public virtual void ResetStatistics()
        {
            TotalCount = 0;
            CheckedCount = 0;
            TotalSize = 0;
            CheckedSize = 0;
            Scanning = false;
            Dirty = false;
            Skipped = false;
            Update();
        }
    }
}
