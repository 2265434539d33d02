/*
 * Puts stored boot optimizations back in place. Run reads the GuardOptimizedEntries registry
 * value, which defaults to 1, and checks the boot-optimizer license. When both pass, or when
 * args.Force is set, it calls CheckAndReapplyOptimizedItems. That method loads the OPTIMIZED and
 * NOTOPTIMIZED boot-store items and pairs them by Key. For every optimized item whose matching
 * not-optimized record has a different original state, it applies the optimization again through
 * BootApplyService. If that fails, it rewrites the OPTIMIZED store record instead. The number of
 * such items is reported back in the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Database.Interface;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Host.Services.Utilities;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class BootProtectService : HostBaseService, IBootProtectServiceHost
    {
        /// <summary>
        /// The registry key under the optimizer root that holds the boot optimizer settings, such
        /// as GuardOptimizedEntries.
        /// </summary>
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");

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


        public BootProtectResponse Run(BootProtectRunArgs args)
        {
            // The guard counts as on only when the stored value is exactly 1. A value of 0, or any
            // other number, turns it off unless Force is given.
            bool bootOptimizer = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries", Convert.ToInt32("1")) == 1;

            uint changeItemsCount = 0;
            if (bootOptimizer || args.Force)
            { 
                // Force skips both the registry guard and the license check. Without Force, both
                // must pass before anything is reapplied.
                if (args.Force || ServiceHelper.IsFeatureEnabled(LicenseFeature.OPTIMIZER_BOOT, Container))
                {
                    Log.Info(LogModule.LOG_MODULE_BOOT_PROTECT, "BootProtect keep optimized entries");
                    changeItemsCount = CheckAndReapplyOptimizedItems();
                }
            }

            // The response is always SUCCESS. ChangedItemsCount stays 0 when the guard or the
            // license stopped the run.
            return new BootProtectResponse()
            {
                Response = EResponse.SUCCESS,
                ChangedItemsCount = changeItemsCount
            };
        }

        /// <summary>
        /// On a store failure this returns an empty list, so callers treat the location as holding
        /// nothing and exit early.
        /// </summary>
        private List<long> GetItemIds(BootStoreLocation location)
        {
            BootStoreGetItemsResponse response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs() { Location = location });
            if (response.Response != EResponse.SUCCESS)
            {
                Log.Error(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "BootProtect: failed to get item ids for location " + location);
                return new List<long>();
            }
            return response.ItemIds;
        }

        private uint CheckAndReapplyOptimizedItems()
        {
            List<long> optimizedItemIds = GetItemIds(BootStoreLocation.OPTIMIZED);
            // Returning here when either location is empty avoids fetching any item bodies.
            if (optimizedItemIds.Count == 0)
            {
                Log.Verbose(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "No protected items found");
                return 0;
            }
            List<long> notOptimizedItemIds = GetItemIds(BootStoreLocation.NOTOPTIMIZED);
            if (notOptimizedItemIds.Count == 0)
            {
                Log.Verbose(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "Nothing to protect found");
                return 0;
            }

            List<BootStoreItem> notOptimizedItems = new List<BootStoreItem>();

            // All not-optimized items are loaded once so that the per-item match below runs in
            // memory. Ids whose item comes back null are dropped.
            foreach (long itemId in notOptimizedItemIds)
            {
                BootStoreItem item = BootStoreService.GetItem(new BootStoreGetDeleteArgs() { Location = BootStoreLocation.NOTOPTIMIZED, ItemId = itemId }).Item;
                if (item != null)
                {
                    notOptimizedItems.Add(item);
                }
            }

            uint changedItemCount = 0;
            foreach (long itemId in optimizedItemIds)
            {
                BootStoreItem optimizedItem = BootStoreService.GetItem(new BootStoreGetDeleteArgs() { Location = BootStoreLocation.OPTIMIZED, ItemId = itemId }).Item;
                if (optimizedItem == null)
                    continue;

                // Pairs records by Key and takes the first one whose original state differs from
                // the target state. For example, with optimized state 2, a same-key record with
                // original state 1 triggers a reapply, while one with original state 2 is skipped.
                BootStoreItem notOptimizedItem =
                    notOptimizedItems.FirstOrDefault(
                        item =>
                            item.Key == optimizedItem.Key &&
                            item.OriginalState != optimizedItem.OptimizedState);
      
                if (notOptimizedItem != null)
                {
                    Log.Verbose(LogModule.LOG_MODULE_BOOT_OPTIMIZER, string.Format("Reapply boot item {0} from state {1} to {2}",
                        optimizedItem.Title, notOptimizedItem.OriginalState, optimizedItem.OptimizedState));

                    // Correct the item if not optimized state
                    int userSessionId = string.IsNullOrEmpty(optimizedItem.UserName) ? 0 : UserModeHelper.GetSessionIdByUsername(optimizedItem.UserName);
                    // The item is applied in session 0 when it has no user name, otherwise in the
                    // session found for that user.
                    bool setOptimizeSucceeded = (BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs() { Item = optimizedItem, SessionId = userSessionId }).Response == EResponse.SUCCESS);
                    if (!setOptimizeSucceeded)
                    {
                        // When applying fails, the OPTIMIZED record is written back to the store
                        // as it is.
                        Log.Info(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "Try to fix optimized state in db");
                        BootStoreAddUpdateArgs addUpdateArgs = new BootStoreAddUpdateArgs() { Location = BootStoreLocation.OPTIMIZED, Item = optimizedItem };
                        if (BootStoreService.UpdateItem(addUpdateArgs).Response != EResponse.SUCCESS)
                        {
                            Log.Error(LogModule.LOG_MODULE_BOOT_OPTIMIZER, string.Format("Can't update BootStoreItem with id={0}", notOptimizedItem.Id));
                        }
                    }
                    // The count includes every mismatch found, whether or not the apply or the
                    // store update succeeded.
                    changedItemCount++;
                }
            }

            Log.Verbose(LogModule.LOG_MODULE_BOOT_OPTIMIZER, "Protected reapplied items: " + changedItemCount);
            return changedItemCount;
        }

        private void NotifyFeatureUsed(FeatureUsedFeature feature)
        {
            // Returns without sending when the feature has no tracking data or no tracking service
            // is injected.
            var mixpanelData = FeatureUsedTracker.GetMixpanelData(feature);
            if (mixpanelData == null || MixpanelService == null)
                return;

            MixpanelService.SendEvent(new MixpanelSendEventArgs(mixpanelData.EventName, mixpanelData.EventKey, mixpanelData.EventValue));
        }
    }
}
