/*
 * Holds the view state of one scanner during the optimize step: flags for scanned, optimized, not
 * optimized, enabled and visible, a status icon with colors, and counts and sizes inherited from
 * ScannerListItem. Each flag setter reports its change through Update with the property's name,
 * and every assignment to Optimizing re-reports the statistic names. The constructor runs Reset,
 * which puts all flags and counters back to their start values. The summary text and
 * CheckedStatistic show what remains (total minus checked) rather than what was checked.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using System.Windows.Media;
using System.Linq;
using System.Globalization;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class OptimizingScannerItem : ScannerListItem
    {
        private bool _enabled;
        private bool _scanned;
        private bool _optimized;
        private bool _notoptimized;
        private bool _visible;
        private string _textIcon;
        private SolidColorBrush _textIconColor;
        private string _scannerName;
        private bool _optimizing;

        [Dependency]
        public IUnityContainer Container { get; set; }
        public object DetailsTitle { get; set; }

        public OptimizingScannerItem(CleanerInfoItem scanner)
            : base(scanner)
        {
            // SupportsExpertMode is fixed for the item's lifetime, because its setter is private
            // and only the constructor assigns it.
            SupportsExpertMode = scanner.SupportsMode(CleanerInfoSupportedModes.Optimize);
            // This runs while Container is still unset, because Unity injects [Dependency]
            // properties after the constructor returns.
            Reset(false);
            // DetailsTitle holds a key built from the scanner name, so Defrag gives
            // DefragCleanerResultsTitle.
            DetailsTitle = ScannerItem.Name + "CleanerResultsTitle";
        }

        protected override string FormatText(string formatStr)
        {
            // A defrag item that is optimizing but has found nothing shows a fixed localized text
            // instead of statistics.
            if (Optimizing && "Defrag".Equals(Name) && TotalCount == 0)
            {
                return Localization.DefragActualization;
            }

            // The local holds the remaining size, total minus checked, clamped at zero: TotalSize
            // 500 and CheckedSize 200 give 300, while CheckedSize 600 gives 0.
            long checkedSize = TotalSize - CheckedSize;
            if (checkedSize < 0)
                checkedSize = 0;
            long checkedCount = TotalCount - CheckedCount;
            if (checkedCount < 0)
                checkedCount = 0;

            FileSizeConverter fileSizeConverter = new FileSizeConverter();
            var checkedSizeStr = (string)fileSizeConverter.Convert(checkedSize, null, null, CultureInfo.InvariantCulture);
            var totalSizeStr = (string)fileSizeConverter.Convert(TotalSize, null, null, CultureInfo.InvariantCulture);

            // The placeholders are {0} the remaining size text, {1} the total size text, {2} the
            // remaining count and {3} the total count; sizes are formatted with FileSizeConverter
            // under the invariant culture.
            return String.Format(formatStr, checkedSizeStr, totalSizeStr, checkedCount, TotalCount);
        }

        public string Name { get { return ScannerItem.Name; } }

        public string ScannerName
        {
            get
            {
                // The name is cached after the first lookup, but only once the container has been
                // injected; before that the getter returns null and tries again on the next read.
                if (_scannerName == null && Container != null)
                {
                    // A defrag scanner whose IssuesFormat is a single space gets the SSD
                    // maintenance title, and every other scanner uses the text id of its name plus
                    // Cleaner.
                    if ("Defrag".Equals(ScannerItem.Name)
                        && " ".Equals(ScannerItem.IssuesFormat))
                        _scannerName = Localization.SSDMaintenance;
                    else
                        _scannerName = LocalizationHelper.TextFromId(ScannerItem.Name + "Cleaner");
                }
                return _scannerName;
            }
        }

        public long CheckedStatistic
        {
            get
            {
                // Counts the items left unchecked: 10 total and 4 checked give 6, and any negative
                // difference becomes 0.
                var idx = TotalCount - CheckedCount;
                return idx <= 0 ? 0 : idx;
            }
        }


        public string TextIcon
        {
            get
            {
                return _textIcon;
            }
            set
            {
                _textIcon = value;
                Update("TextIcon");
            }
        }

        public SolidColorBrush TextIconColor
        {
            get
            {
                return _textIconColor;
            }
            set
            {
                _textIconColor = value;
                Update("TextIconColor");
            }
        }

        public object TextIconHoverColor { get; set; }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                Update("Visible");
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                Update("Enabled");
            }
        }

        public bool Scanned
        {
            get
            {
                return _scanned;
            }
            set
            {
                _scanned = value;
                Update("Scanned");
            }
        }

        public bool Optimized
        {
            get
            {
                return _optimized;
            }
            set
            {
                _optimized = value;
                Update("Optimized");
                // CheckboxVisible is reported as well, though here it always returns false.
                Update("CheckboxVisible");
            }
        }

        public bool NotOptimized
        {
            get
            {
                return _notoptimized;
            }
            set
            {
                _notoptimized = value;
                Update("NotOptimized");
                Update("CheckboxVisible");
            }
        }

        public bool CheckboxVisible { get { return false; } }

        public virtual bool IsFeatureEnabled
        {
            get
            {
                // Container must already be injected, since it is used without a null check; a
                // scanner with no repair service registered under its name is never enabled.
                if (!Container.IsRegistered<IRepairServiceClient>(Name)) return false;
                // Takes the first LicenseFeature member whose name starts with the scanner name
                // plus CleanerOptimize, so Defrag matches members beginning with
                // DefragCleanerOptimize; if none matches, FirstOrDefault returns the enum's
                // default value.
                var feature = Enum.GetValues(typeof(LicenseFeature)).Cast<object>().Where(item => item.ToString().StartsWith(Name + "CleanerOptimize")).Cast<LicenseFeature>().FirstOrDefault();
                // The default value counts as no matching feature, and the result is then false
                // without asking the license cache.
                return feature != default(LicenseFeature) && LicenseCache.GetFeature(new LicenseFeatureArgs { Feature = feature }).Available == LicenseFeatureAvailable.Enabled;
            }
        }

        public string Caption
        {
            get { return LocalizationHelper.TextFromId(Name); }
        }


        public bool Optimizing
        {
            get
            {
                return _optimizing;
            }
            set
            {
                _optimizing = value;
                UpdateStatistics();
            }

        }

        public bool IgnoreStatistics { get; set; }
        public bool ExpertMode { get; set; }
        public bool SupportsExpertMode { get; private set; }

        public void Reset(bool isChecked)
        {
            // Enabled ends up true and every other flag false, counters and sizes go to zero, and
            // IsChecked takes the caller's value.
            Scanned = false;
            Optimized = false;
            Enabled = true;
            IsChecked = isChecked;
            TotalCount = 0;
            CheckedCount = 0;
            TotalSize = 0;
            CheckedSize = 0;
            NotOptimized = false;
            Optimizing = false;
            IgnoreStatistics = false;
            ExpertMode = false;
        }

        public void SetIcon(ScannerInfoIcon infoIcon)
        {
            // Each icon case sets the glyph and both colors from application resources, which
            // needs Application.Current and throws if a key is missing; None and Skipped only
            // clear the glyph and keep the previous colors.
            switch (infoIcon)
            {
                case ScannerInfoIcon.None:
                    TextIcon = string.Empty;
                    break;
                case ScannerInfoIcon.Optimizing:
                    TextIcon = "\uE038";
                    TextIconColor = (SolidColorBrush)Application.Current.FindResource("WaitingIconColor");
                    TextIconHoverColor = (SolidColorBrush)Application.Current.FindResource("WaitingIconColor");
                    break;
                case ScannerInfoIcon.AllCleaned:
                    TextIcon = "\uE021";
                    TextIconColor = (SolidColorBrush)Application.Current.FindResource("GoodScoreBrush");
                    TextIconHoverColor = (SolidColorBrush)Application.Current.FindResource("GoodScoreBrush");
                    break;
                case ScannerInfoIcon.PartlyCleaned:
                    TextIcon = "\uE025";
                    TextIconColor = (SolidColorBrush)Application.Current.FindResource("MediumScoreBrush");
                    TextIconHoverColor = (SolidColorBrush)Application.Current.FindResource("MediumScoreBrush");
                    break;
                case ScannerInfoIcon.Skipped:
                    TextIcon = string.Empty;
                    break;
            }
        }

        public void UpdateStatistics()
        {
            // The Optimizing setter calls this on every assignment, including the one from Reset,
            // because FormatText for defrag depends on Optimizing.
            Update("TotalStatistic");
            Update("CheckedStatistic");
            Update("CustomStatistic");
        }
    }
}
