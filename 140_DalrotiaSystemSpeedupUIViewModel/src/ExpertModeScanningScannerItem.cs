/*
 * Turns a scanner list entry into an expert-mode switch whose checked state lives only in memory:
 * reading and writing settings become a fixed false and a no-op, and the summary text is always
 * empty. Visibility, the shown name, the extra total size and statistics come from an
 * ExpertModeScannerItemBase helper set up from the same CleanerInfoItem. When the check box
 * changes, the handler sends either a confirmation request that carries the extra size, or a
 * message that expert mode was switched off.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ExpertModeScanningScannerItem : ScanningScannerItem
    {
        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        private readonly ExpertModeScannerItemBase _baseItem = new ExpertModeScannerItemBase();

        public ExpertModeScanningScannerItem(CleanerInfoItem scanner)
            : base(scanner)
        {
            // This is set before the handler is attached, so storing the first false sends no
            // message.
            IsChecked = false;
            _baseItem.Init(scanner);
            OnIsCheckedChanged += OnIsCheckedChangedHandler;
        }

        void OnIsCheckedChangedHandler(object sender)
        {
            if (!(sender is ExpertModeScanningScannerItem)) return;
            var scanner = (ExpertModeScanningScannerItem)sender;
            // Hidden items send nothing, so changes made while the item is not shown have no
            // effect outside it.
            if (!scanner.IsVisible) return;
            if (scanner.IsChecked)
                Messenger.Default.Send(new ShowExpertModeConfirmationMessage
                    {
                        ExtraTotalSize = _baseItem.ExpertExtraTotalSizeNumber,
                        CallerViewModel = this
                    });
            else
                Messenger.Default.Send(new ExpertModeChangedMessage { Enabled = false });
        }

        protected override string FormatText(string formatStr)
        {
            return string.Empty;
        }

        protected override bool ReadIsChecked()
        {
            return false;
        }

        protected override void WriteIsChecked(bool value)
        {
        }

        public bool HasCustomStatistic
        {
            get { return true; }
        }

        public bool HasToolTip
        {
            get { return true; }
        }

        public string ToolTip
        {
            get
            {
                return ScannerName;
            }
        }

        public new string ScannerName
        {
            get { return _baseItem.ScannerName(Localization.CleanerExpertModeAvailable); }
        }

        public bool IsVisible
        {
            get { return _baseItem.IsVisible(LicenseCache); }
        }

        public override bool IsFeatureEnabled
        {
            get
            {
                // During a scan, any shown icon other than this glyph makes the item count as
                // enabled without asking the license.
                if(Scanning && !String.IsNullOrWhiteSpace(TextIcon) && TextIcon != "\uE022")
                    return true;

                return LicenseCache.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ExpertMode }).Available == LicenseFeatureAvailable.Enabled;
            }
        }

        public override void ResetStatistics()
        {
            base.ResetStatistics();
            _baseItem.ResetStatistics(LicenseCache);
        }

        public override void Update()
        {
            // The flag is true only when no scan runs and the item is visible, and the helper is
            // updated before base.Update runs.
            _baseItem.Update(StatisticsService, !Scanning && IsVisible);
            base.Update();
        }

        public long ExpertExtraTotalSizeNumber
        {
            get { return _baseItem.ExpertExtraTotalSizeNumber; }
        }
    }
}
