/*
 * Keeps boot items in the state the optimizer chose. Run checks a registry switch and the license
 * feature, unless the call forces it. It then loads the items stored as optimized and the items
 * stored as clear. Where a clear item with the same key has an original state different from the
 * optimized state, the optimization is applied again in the owning user's session; if that fails,
 * the optimized record is written back to the store. The number of matched items is returned in
 * the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Extensions;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

#pragma warning disable SA1633 // File must have header

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
  public partial class BootProtectService : HostBaseService, IBootProtectServiceHost, IBootProtectServiceBase
  {
    [Dependency]
    public IUnityContainer Container { get; set; }

    [Dependency]
    public IMixpanelServiceHost MixpanelService { get; set; }

    [Dependency]
    public IBootStoreServiceHost BootStoreService { get; set; }

    [Dependency]
    public IBootApplyServiceHost BootApplyService { get; set; }

    [Dependency]
    public IRegistryBackend RegistryBackend { get; set; }

    [Dependency]
    public ILicenseServiceHost LicenseService { get; set; }

    /// <summary>
    /// Registry key under the product root that holds BootOptimizer options such as
    /// GuardOptimizedEntries.
    /// </summary>
    private readonly String _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");

    public BootProtectResponse Run(BootProtectRunArgs args)
    {
      // GuardOptimizedEntries defaults to 1, so the guard is on unless the registry value exists
      // and differs from 1.
      bool guardOptimizedEntries = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries", Convert.ToInt32("1")) == 1;

      uint count = 0;

      // Force skips both the registry switch and the license check. Without it, both must pass.
      if (guardOptimizedEntries || args.Force)
      {
        if (args.Force || ServiceHelper.IsFeatureEnabled(LicenseFeature.BootProtect, Container))
        {
          Log.Info(LogModule.BootProtect, "BootProtect keep optimized entries");

          count = CheckAndReapplyOptimizedItems();
        }
      }

      // Success is reported even when nothing ran; ChangedItemsCount then stays 0.
      return new BootProtectResponse() { Response = EResponse.Success, ChangedItemsCount = count };
    }

    /// <summary>
    /// A failed store query returns an empty list, which callers treat the same as a location with
    /// no items.
    /// </summary>
    private List<long> GetItemIds(BootStoreLocation location)
    {
      var response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs() { Location = location });
      if (response.Response != EResponse.Success)
      {
        Log.Error(LogModule.BootOptimizer, "BootProtect: failed to get item ids for location " + location);
        return new List<long>();
      }
      return response.ItemIds;
    }
    private uint CheckAndReapplyOptimizedItems()
    {
      var optimizedItemIds = GetItemIds(BootStoreLocation.Optimized);
      if (optimizedItemIds.Count == 0)
      {
        Log.Verbose(LogModule.BootOptimizer, "No protected items found");
        return 0;
      }

      var clearItemIds = GetItemIds(BootStoreLocation.Clear);
      if (clearItemIds.Count == 0)
      {
        Log.Verbose(LogModule.BootOptimizer, "Nothing to protect found");
        return 0;
      }

      // Clear items are loaded once up front so each optimized item can be matched in memory. Ids
      // whose lookup yields no item are skipped.
      List<BootStoreItem> clearItems = new List<BootStoreItem>();

      foreach (var itemId in clearItemIds)
      {
        var item = this.BootStoreService.GetItem(new BootStoreGetDeleteArgs() { Location = BootStoreLocation.Clear, ItemId = itemId });
        if (item.Item != null)
        {
          clearItems.Add(item.Item);
        }
      }

      uint count = 0;
      foreach (var itemId in optimizedItemIds)
      {
        var optimizedItem = this.BootStoreService.GetItem(new BootStoreGetDeleteArgs() { Location = BootStoreLocation.Optimized, ItemId = itemId }).Item;
        if (optimizedItem != null)
        {
          // Picks the first clear item with the same key whose original state differs from the
          // optimized state; a matching key in the same state needs no reapply.
          var clearItem = clearItems.FirstOrDefault(item => item.Key == optimizedItem.Key && item.OriginalState != optimizedItem.OptimizedState);
          if (clearItem != null)
          {
            Log.Verbose(LogModule.BootOptimizer, string.Format("Reapply boot item {0} from state {1} to {2}", optimizedItem.Title, clearItem.OriginalState, optimizedItem.OptimizedState));
            // Items without a user name use session 0; otherwise the session is looked up from the
            // name.
            var userSessionId = string.IsNullOrEmpty(optimizedItem.UserName) ? 0 : UserModeHelper.GetSessionIdByUsername(optimizedItem.UserName);

            if (BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs() { Item = optimizedItem, SessionId = userSessionId }).Response != EResponse.Success)
            {
              // try to update database on failure
              Log.Info(LogModule.BootOptimizer, "Try to fix optimized state in db");
              var args = new BootStoreAddUpdateArgs() { Location = BootStoreLocation.Optimized, Item = optimizedItem };
              if (this.BootStoreService.UpdateItem(args).Response != EResponse.Success)
              {
                Log.Error(LogModule.BootOptimizer, string.Format("Can't update BootStoreItem with id={0}", clearItem.Id));
              }
            }
            // Counted for every matched item, whether or not OptimizeItem succeeded.
            count++;
          }
        }
      }

      Log.Verbose(LogModule.BootOptimizer, "Protected reapplied items: " + count);
      return count;
    }

    /// <summary>
    /// Does nothing when the tracker has no data for the feature or no Mixpanel service is
    /// injected.
    /// </summary>
    private void NotifyFeatureUsed(FeatureUsedFeature feature)
    {
      var data = FeatureUsedTracker.GetMixpanelData(feature);
      if (data == null || this.MixpanelService == null)
      {
        return;
      }
      this.MixpanelService.SendEvent(new MixpanelSendEventArgs(data.EventName, data.EventKey, data.EventValue));
    }

  }
}
