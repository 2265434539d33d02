/*
 * Setting whose value is chosen from the local drives reported by a utilities service resolved
 * from the container. QueryDrives builds that list, and saving or reloading refreshes every drive
 * item so each can reflect the current selection. Only drives of two of the service's types are
 * listed. The list is never empty: without a service, a response or a matching drive, it holds a
 * single C:\ entry.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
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
      // A null value is stored as an empty string rather than skipped.
      if (Value == null)
        _value = string.Empty;
      if (SettingsService != null)
      {
        SettingsService.SetValue(new SettingsSetArgs
                                 {
                                   Section = (string)Section,
                                   Key = (string)Key,
                                   Value = ValueToString(_value)
                                 });
      }

      // QueryDrives must have run first, because Drives is cast to the collection it builds.
      var drives = (ObservableCollection<SettingsParameterDiveListItemInfo>)Drives;
      foreach (var drive in drives)
      {
        drive.Update();
      }
    }


    private ObservableCollection<SettingsParameterDiveListItemInfo> GetDrives()
    {
      var result = new ObservableCollection<SettingsParameterDiveListItemInfo>();

      if (_utilsService != null)
      {
        var drivesResponse = _utilsService.GetLocalDrives();
        if (drivesResponse != null && drivesResponse.Drives != null)
        {
          foreach (var drive in drivesResponse.Drives)
          {
            if (drive.Type == UtilsGetDrivesType.FourthHardDrive || drive.Type == UtilsGetDrivesType.SecondHardDrive)
            {
              result.Add(new SettingsParameterDiveListItemInfo(this)
                         {
                           Name = string.IsNullOrEmpty(drive.Label) ? Localization.Volume : drive.Label,
                           Letter = string.IsNullOrEmpty(drive.Name) ? "?" : drive.Name
                         });
            }
          }
        }
      }

      if (!result.Any())
        result.Add(new SettingsParameterDiveListItemInfo(this) { Letter = @"C:\", Name = Localization.Volume });

      return result;
    }


    public void QueryDrives()
    {
      // Replaces the whole collection and tells the view that Drives changed.
      Drives = GetDrives();
      Update("Drives");
    }

    public override void Reload()
    {
      base.Reload();

      var drives = (ObservableCollection<SettingsParameterDiveListItemInfo>)Drives;
      foreach (var drive in drives)
      {
        drive.Update();
      }
    }
  }
}
