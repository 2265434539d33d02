/*
 * Drive-selection row: QueryDrives asks the utils service for local drives, keeps hard-disk and
 * removable ones as item objects in Drives, and raises a change for Drives. The row's own Value is
 * saved and reread through the base store path. Each save or reload also calls Update on every
 * drive item. QueryDrives must have filled Drives before SaveSetting or Reload run, because both
 * cast Drives to the item collection and enumerate it.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterDriveListInfo : SettingsParameterInfo
    {
        private readonly IUtilsServiceClient _utilsService;

        public object Drives { get; set; }

        public SettingsParameterDriveListInfo(IUnityContainer container) : base(container)
        {
            _utilsService = container.Resolve<IUtilsServiceClient>();
            Style = SettingsParameterStyle.DriveList;
        }

        protected override void SaveSetting()
        {
            // A null Value becomes an empty string, so the store receives "" rather than null;
            // unlike the base version, no blank check stops this write.
            if (Value == null) _value = string.Empty;
            if (SettingsService != null)
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string) Section, Key = (string) Key, Value = ValueToString(_value) });
            
            foreach (var item in (ObservableCollection<SettingsParameterDiveListItemInfo>) Drives)
            {
                item.Update();
            }
        }

        private ObservableCollection<SettingsParameterDiveListItemInfo> GetDrives()
        {
            var drivesList = new ObservableCollection<SettingsParameterDiveListItemInfo>();
            if (_utilsService != null)
            {
                var drives = _utilsService.GetLocalDrives();
                // A null response or a null Drives list leaves the list empty, which leads to the
                // fallback entry below.
                if (drives != null && drives.Drives != null)
                {
                    foreach (var drive in drives.Drives)
                    {
                        // only HD or removable
                        if (drive.Type == UtilsGetDrivesType.Hd || drive.Type == UtilsGetDrivesType.Removable)
                        {
                            drivesList.Add(new SettingsParameterDiveListItemInfo(this)
                            {
                                Name = string.IsNullOrEmpty(drive.Label) ? Localization.Volume : drive.Label,
                                Letter = string.IsNullOrEmpty(drive.Name) ? "?" : drive.Name
                            });
                        }
                    }
                }
            }
            // With no service, no response or no matching drive, a single C:\ entry named with the
            // localized volume text is offered, so the list is never empty.
            if (!drivesList.Any())
            {
                drivesList.Add(new SettingsParameterDiveListItemInfo(this)
                {
                    Letter = "C:\\",
                    Name = Localization.Volume
                });
            }
            return drivesList;
        }

        public void QueryDrives()
        {
            Drives = GetDrives();
            Update("Drives");
        }

        public override void Reload()
        {
            base.Reload();
            foreach (var driveItem in (ObservableCollection<SettingsParameterDiveListItemInfo>) Drives)
            {
                driveItem.Update();
            }
        }
    }
}
