// The bases of the one-click-fix scanner rows (ScanningScannerItem, OptimizingScannerItem, the expert mode rows),
// which no first-commit file declares; written from their callers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>One cleaner's row: its counts and sizes, shown through the cleaner's IssuesFormat.</summary>
    public abstract class ScannerListItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private string _textIcon;
        private bool _iconVisible;
        private bool _isVisible = true;

        protected ScannerListItem(CleanerInfoItem scanner)
        {
            ScannerItem = scanner;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Dependency]
        public LicenseCache LicenseCache { get; set; }

        public CleanerInfoItem ScannerItem { get; private set; }

        public long TotalCount { get; set; }
        public long CheckedCount { get; set; }
        public long TotalSize { get; set; }
        public long CheckedSize { get; set; }

        public ICommand ProBadgeCommand { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; Update("IsVisible"); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Update("IsChecked"); }
        }

        public string TextIcon
        {
            get { return _textIcon; }
            set { _textIcon = value; Update("TextIcon"); }
        }

        public bool IconVisible
        {
            get { return _iconVisible; }
            set { _iconVisible = value; Update("IconVisible"); }
        }

        /// <summary>The row's statistics text: the cleaner's IssuesFormat filled in by the row.</summary>
        public string TotalStatistic
        {
            get { return FormatText(ScannerItem.IssuesFormat ?? string.Empty); }
        }

        protected virtual string FormatText(string formatStr)
        {
            return String.Format(formatStr, CheckedSize, TotalSize, CheckedCount, TotalCount);
        }

        public void Update(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Refreshes every binding of the row.</summary>
        public virtual void Update()
        {
            Update(string.Empty);
        }
    }

    /// <summary>
    /// What the expert mode rows share: the extra size a repair of every found item (not only the
    /// safe ones) would free, read from the statistics service.
    /// </summary>
    public class ExpertModeScannerItemBase
    {
        private CleanerInfoItem _scanner;

        public long ExpertExtraTotalSizeNumber { get; private set; }

        public void Init(CleanerInfoItem scanner)
        {
            _scanner = scanner;
        }

        /// <summary>The row's text, the format given the extra size as text.</summary>
        public string ScannerName(string format)
        {
            var size = (string)new FileSizeConverter().Convert(ExpertExtraTotalSizeNumber, null, null, CultureInfo.InvariantCulture);
            return String.Format(format, size);
        }

        /// <summary>Shown only when expert mode would free more than the safe repair.</summary>
        public bool IsVisible(LicenseCache licenseCache)
        {
            return ExpertExtraTotalSizeNumber > 0;
        }

        public void ResetStatistics(LicenseCache licenseCache)
        {
            ExpertExtraTotalSizeNumber = 0;
        }

        /// <summary>
        /// Sums, over the scanners, the size found by the last scan less the size of the checked
        /// (safe) items.
        /// </summary>
        public void Update(IStatisticsServiceClient statisticsService, bool refresh)
        {
            if (!refresh || statisticsService == null) return;
            long extra = 0;
            foreach (var scanner in GlobalDefinitions.SupportedScanners)
            {
                var all = statisticsService.GetCleaner(new StatisticsGetCleanerArgs { Name = scanner.Name, Filter = StatisticsFilter.All });
                var safe = statisticsService.GetCleaner(new StatisticsGetCleanerArgs { Name = scanner.Name, Filter = StatisticsFilter.Checked });
                if (all != null && safe != null && all.LastScanFoundSize > safe.LastScanFoundSize)
                    extra += all.LastScanFoundSize - safe.LastScanFoundSize;
            }
            ExpertExtraTotalSizeNumber = extra;
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The optimize page's expert mode row: no figures of its own, gated by the ExpertMode licence.</summary>
    public class ExpertModeOptimizingScannerItem : OptimizingScannerItem
    {
        public ExpertModeOptimizingScannerItem(CleanerInfoItem scanner) : base(scanner) { }

        protected override string FormatText(string formatStr)
        {
            return string.Empty;
        }

        public override bool IsFeatureEnabled
        {
            get { return LicenseCache.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ExpertMode }).Available == LicenseFeatureAvailable.Enabled; }
        }
    }

    /// <summary>The optimize page's upsell row: what the scan found that only a paid licence cleans (its TotalSize).</summary>
    public class FullOptimizationOptimizingScannerItem : OptimizingScannerItem
    {
        public FullOptimizationOptimizingScannerItem(CleanerInfoItem scanner) : base(scanner) { }

        public string PaidExtraTotalSize
        {
            get { return (string)new FileSizeConverter().Convert(TotalSize, null, null, CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>A caption row of the optimize list; it shows no figures.</summary>
    public class HeadlineOptimizingScannerItem : OptimizingScannerItem
    {
        public HeadlineOptimizingScannerItem(CleanerInfoItem scanner) : base(scanner) { }

        protected override string FormatText(string formatStr)
        {
            return string.Empty;
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>shell32's SHChangeNotify: tells Explorer that associations or items changed.</summary>
    public static class ShChangeNotify
    {
        public enum ChangeNotifyEventID { SHCNE_ASSOCCHANGED = 0x08000000 }

        [Flags]
        public enum ChangeNotifyFlags { SHCNF_IDLIST = 0 }

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern void SHChangeNotify(ChangeNotifyEventID wEventId, ChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);
    }
}
