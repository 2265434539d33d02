/*
 * Decides on a schedule whether to scan and clean junk for a user session, and later whether to
 * tell that session about the result. PerformMaintenance checks the enable flag and the interval,
 * then scans through the backend. Depending on the mode it either only records the scan or cleans
 * and records the clean, storing the counts in the CleanerStatistics table. ShowNotification runs
 * on its own interval, reads those counts back and starts a popup through the host client. Clean
 * results are cleared once shown, while scan results are kept. Settings come from registry values
 * under SystemCareKey, and timestamps are stored as Unix time in the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
  public class OnWatchService : IOnWatchService
  {
    [Dependency]
    public IUnityContainer Container { get; set; }

    [Dependency]
    public IOnWatchBackend Backend { get; set; }

    [Dependency]
    public IDatabaseService DatabaseService { get; set; }

    private static readonly String SystemCareKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "SystemCare");

    private bool IsMaintenanceEnabled()
    {
      // A missing value defaults to enabled, and any value above zero enables.
      return RegistryHelper.ReadInteger(SystemCareKey, "OnWatchEnabled", "1") > 0;
    }

    private int GetMaintenanceMode()
    {
      // 0 only notifies, 1 cleans safe items only and 2 cleans all; any other value scans but
      // records nothing.
      return RegistryHelper.ReadInteger(SystemCareKey, "OnWatchMode", "0");
    }

    private OnWatchStatisticsSource GetCleanStatisticsSource()
    {
      // With cleanup results hidden, the source becomes Invalid and SaveStatistics stores zero
      // counts, so no popup follows a clean.
      int ShowResult  = RegistryHelper.ReadInteger(SystemCareKey, "ShowCleanupResults", "1");
      if(ShowResult != 0)
        return OnWatchStatisticsSource.Clean;
      return OnWatchStatisticsSource.Invalid;
    }

    private bool IsMaintenanceRequired()
    {
      long value;
      // On the first run the last-run stamp is set to now, so the first maintenance happens only
      // after one full interval.
      if(!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, out value))
      {
        Log.Info(LogModule.OnWatch, "OnWatch maintenance init last run");
        value = TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now);
        DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, value);
      }

      DateTime lastTimestamp = TimestampHelper.UnixTimestampToDateTime(value);
      Log.Info(LogModule.OnWatch, "OnWatch maintenance last run: " + lastTimestamp);

      int intervalHours = RegistryHelper.ReadInteger(SystemCareKey, "OnWatchPeriod", "24");
      // A stored value of 24 is kept as hours; any other value is read as seconds and divided
      // down, e.g. 43200 becomes 12 hours.
      if(intervalHours != Convert.ToInt32("24"))
        intervalHours /= 3600;
      Log.Info(LogModule.OnWatch, "OnWatch maintenance interval: " + intervalHours);

      // E.g. a last run 30 hours ago with an interval of 24 gives 30 > 24, so maintenance is due.
      bool required = (DateTime.Now - lastTimestamp).TotalHours > intervalHours;

      if(required)
      {
        // The stamp moves before scanning, so a scan that fails or finds too little still waits a
        // full interval before the next try.
        Log.Info(LogModule.OnWatch, "OnWatch maintenance required, updating last run");
        DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
      }

      return required;
    }

    private bool IsMaintenanceMinLimitReached(long items, long size)
    {
      // These are thresholds to exceed: maintenance goes on if either the item count or the size
      // is above them.
      int maxSizeMb = RegistryHelper.ReadInteger(SystemCareKey, "MinSizeOfJunk", "200");
      int maxItems  = RegistryHelper.ReadInteger(SystemCareKey, "MinNumberOfIssues", "500");

      // Size is in bytes and is cut to whole megabytes by integer division, e.g. 314572800 bytes
      // gives 300, which is above the default of 200.
      return items > maxItems || ((size / 1024) / 1024) > maxSizeMb;
    }

    private void SaveStatistics(OnWatchStatisticsSource source, long items, long size)
    {
      // An Invalid source always stores zero counts, which ShowNotification then treats as no
      // data.
      if(source == OnWatchStatisticsSource.Invalid)
      {
        items = 0;
        size  = 0;
      }

      DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSource, (long)source);
      DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceItems, items);
      DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSize, size);
    }

    private void UpdateLifeTimeSaved(long ticks)
    {
      long lifetimeSaved = 0;
      // Adds the scan's duration in ticks to the stored running total, then sends the new total as
      // an event when the event service is registered.
      DbAccessHelper.ReadLongValue(DatabaseService, "CustomerValue", CustomerValue.LifeTimeSaved.ToString(), out lifetimeSaved);

      lifetimeSaved += ticks;
      DbAccessHelper.WriteLongValue(DatabaseService, "CustomerValue", CustomerValue.LifeTimeSaved.ToString(), lifetimeSaved);

      if(!Container.IsRegistered<IMixpanelServiceHost>())
        return;

      Container.Resolve<IMixpanelServiceHost>().SendEvent(new MixpanelSendEventArgs
      {
        Name      = MixpanelEventName.SendCustomerValue,
        Keys      = new List<MixpanelEventKey> { MixpanelEventKey.Group, MixpanelEventKey.CustomerValue },
        Values    = new List<String>
        {
          "OnWatch lifetime saved",
          lifetimeSaved.ToString()
        }
      });
    }

    public void PerformMaintenance(int sessionId)
    {
      try
      {
        if(!IsMaintenanceEnabled())
        {
          Log.Info(LogModule.OnWatch, "OnWatch maintenance is disbled");
          return;
        }

        if(!IsMaintenanceRequired())
        {
          Log.Info(LogModule.OnWatch, "No OnWatch maintenance is currently required");
          return;
        }

        int maintenanceMode = GetMaintenanceMode();

        long numItems = 0, sizeItems = 0;

        DateTime beforeScan = DateTime.Now;
        // Mode 1 excludes items with warnings from the scan, while modes 0 and 2 include them;
        // numItems and sizeItems are filled through ref.
        List<String> junkItems = Backend.ScanJunk(maintenanceMode == 1 ? OnWatchScanMode.ExcludeWarnings : OnWatchScanMode.IncludeWarnings, sessionId, ref numItems, ref sizeItems);
        // The lifetime counter grows by the scan time even when the limit check below then stops
        // the run.
        UpdateLifeTimeSaved((DateTime.Now - beforeScan).Ticks);

        Log.Info(LogModule.OnWatch, String.Format("OnWatch maintenance for session {0} found {1}/{2} junk", sessionId, numItems, sizeItems));

        if(!IsMaintenanceMinLimitReached(numItems, sizeItems))
        {
          Log.Info(LogModule.OnWatch, "No OnWatch maintenance required for found junk (min limit not reached)");
          return;
        }

        // Statistics are stored only for scan data (mode 0) or after a successful clean; a failed
        // clean leaves the previous statistics in place.
        switch(maintenanceMode)
        {
          case 0  : // show notification only
            Log.Info(LogModule.OnWatch, "OnWatch maintenance show notification only");
            SaveStatistics(OnWatchStatisticsSource.Scan, numItems, sizeItems);
          break;
          case 1  : // remove safe only
            Log.Info(LogModule.OnWatch, "OnWatch maintenance remove safe junk only");
            if(Backend.CleanJunk(junkItems))
              SaveStatistics(GetCleanStatisticsSource(), numItems, sizeItems);
          break;
          case 2  : // remove all
            Log.Info(LogModule.OnWatch, "OnWatch maintenance remove all junk");
            if(Backend.CleanJunk(junkItems))
              SaveStatistics(GetCleanStatisticsSource(), numItems, sizeItems);
          break;
        }
      }
      catch(Exception exception)
      {
        Log.Error(LogModule.OnWatch, "Cannot perform OnWatch maintenance: " + exception.Message);
      }
    }

    private bool GetNotificationData(ref OnWatchStatisticsSource source, ref long items, ref long size)
    {
      long value;
      // Only a missing source makes this return false; the item and size reads are not checked.
      if(!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSource, out value))
        return false;

      source = (OnWatchStatisticsSource)value;
      DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceItems, out items);
      DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSize, out size);

      return true;
    }

    private void ShowNotificationPopup(int sessionId, OnWatchStatisticsSource source, long items, long size)
    {
      // Session ids below 1 and Invalid data never show a popup.
      if(sessionId < 1 || source == OnWatchStatisticsSource.Invalid)
        return;

      string userInterfaceRegKeyPath = Path.Combine(GlobalDefinitions.OptimizerRegKey, "UserInterface");
      if(RegistryHelper.ReadInteger(userInterfaceRegKeyPath, "SilentMode", 0) == 1)
        return;

      OptimizerHostCommandsClient client = new OptimizerHostCommandsClient();
      if(client.Connect())
      {
        string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
        // Arguments are the clean flag (1 for Clean, 0 for Scan), the item count and the size in
        // bytes, e.g. "IssuesWindow 1 42 314572800".
        String arguments  = String.Format("{0} {1} {2}", source == OnWatchStatisticsSource.Clean ? "1" : "0", items, size);
        client.StartProcess("OptimizerPopupIssuesWindow", path, "IssuesWindow " + arguments, sessionId);

        client.Disconnect();
      }
    }

    private bool IsNotificationRequired()
    {
      long value;
      // As with the maintenance stamp, a missing value starts the clock now; this method only
      // reads, and ShowNotification moves the stamp after deciding.
      if(!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, out value))
      {
        Log.Info(LogModule.OnWatch, "OnWatch notification init last shown");
        value = TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now);
        DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, value);
      }

      DateTime lastTimestamp = TimestampHelper.UnixTimestampToDateTime(value);
      Log.Info(LogModule.OnWatch, "OnWatch notification last shown: " + lastTimestamp);

      int intervalHours = RegistryHelper.ReadInteger(SystemCareKey, "OnWatchNotificationPeriod", "12");
      Log.Info(LogModule.OnWatch, "OnWatch notification interval: " + intervalHours);

      // Hours are used as stored here, with no seconds conversion, and default to 12.
      bool required = (DateTime.Now - lastTimestamp).TotalHours > intervalHours;
      return required;
    }

    public void ShowNotification(int sessionId)
    {
      try
      {
        if(!IsMaintenanceEnabled())
        {
          Log.Info(LogModule.OnWatch, "OnWatch notification is disbled");
          return;
        }

        if(!IsNotificationRequired())
        {
          Log.Info(LogModule.OnWatch, "No OnWatch notification is currently required");
          return;
        }

        OnWatchStatisticsSource source  = OnWatchStatisticsSource.Invalid;
        long numItems = 0, sizeItems = 0;
        if(!GetNotificationData(ref source, ref numItems, ref sizeItems))
        {
          Log.Warning(LogModule.OnWatch, "No OnWatch source in statistics");
          return;
        }

        switch(source)
        {
          case OnWatchStatisticsSource.Scan   :
            Log.Info(LogModule.OnWatch, "OnWatch valid scan data for notification");
            ShowNotificationPopup(sessionId, OnWatchStatisticsSource.Scan, numItems, sizeItems);
          break;
          case OnWatchStatisticsSource.Clean  :
            Log.Info(LogModule.OnWatch, "OnWatch valid clean data for notification");
            ShowNotificationPopup(sessionId, OnWatchStatisticsSource.Clean, numItems, sizeItems);
            // Clean results are cleared after being shown once. Scan results stay and are shown
            // again at each notification interval until overwritten.
            SaveStatistics(OnWatchStatisticsSource.Invalid, 0, 0);
          break;
          default :
            Log.Info(LogModule.OnWatch, "OnWatch no data for notification");
          break;
        }

        Log.Info(LogModule.OnWatch, "OnWatch updating notification last shown");
        // Reached for every source read, including Invalid, so the notification interval restarts
        // even when no popup was shown.
        DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
      }
      catch(Exception exception)
      {
        Log.Error(LogModule.OnWatch, "Cannot show OnWatch notification: " + exception.Message);
      }
    }

    public void ClearMaintenanceData()
    {
      try
      {
        Log.Info(LogModule.OnWatch, "Clearing OnWatch data");
        // Sets the source to Invalid with zero counts, so the next ShowNotification finds no data
        // to show.
        SaveStatistics(OnWatchStatisticsSource.Invalid, 0, 0);
      }
      catch(Exception exception)
      {
        Log.Error(LogModule.OnWatch, "Cannot clear OnWatch data: " + exception.Message);
      }
    }
  }
}
