/*
 * Settings entry shown as a drive list: besides its own string value, it holds a collection of
 * per-drive items, each created with this entry as its parent. QueryDrives fills Drives and raises
 * a change notification for it. Saving writes the main value and then calls Update on every drive
 * item, and reloading does the same after the base re-read. QueryDrives has to run before saving
 * or reloading, because both cast and enumerate Drives.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterDriveListInfo : SettingsParameterInfo
    {
        #region DrivesProperty

        public object Drives { get; set; }

        #endregion DrivesProperty

        #region Constructors

        public SettingsParameterDriveListInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.DriveList;
        }

        #endregion Constructors

        #region Setting

        protected override void SaveSetting()
        {
            // Unlike the base save, this skips the blank check, so an empty value is stored, with
            // null turned into an empty string.
            if (Value == null)
                _value = string.Empty;
            // save main setting
            if (SettingsService != null)
                SettingsService.SetValue(new SettingsSetArgs { Section = (string)Section, Key = (string)Key, Value = ValueToString(_value) });
            // also save sub settings
            var drives = (ObservableCollection<SettingsParameterDiveListItemInfo>)Drives;
            foreach (var drive in drives)
                drive.Update();
        }

        #endregion Setting

        #region Drive

        private ObservableCollection<SettingsParameterDiveListItemInfo> GetDrives()
        {
            var drives = new ObservableCollection<SettingsParameterDiveListItemInfo>();
            // The collection is new and empty at this point, so the C:\ fallback item is always
            // added and returned on its own.
            if (!drives.Any())
                drives.Add(new SettingsParameterDiveListItemInfo(this)
                {
                    Letter = @"C:\",
                    Name = Localization.Volume
                }); // fallback

            return drives;
        }

        public void QueryDrives()
        {
            Drives = GetDrives();
            Update("Drives");
        }

        #endregion Drive

        #region Reload

        public override void Reload()
        {
            base.Reload();
            var drives = (ObservableCollection<SettingsParameterDiveListItemInfo>)Drives;
            foreach (var drive in drives)
                drive.Update();
        }

        #endregion Reload
    }
}
