using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    // boot protect service
    public class BootProtectService : HostBaseService
    {
        public IUnityContainer Container { get; set; }

        // services
        public IMixpanelServiceHost MixpanelService { get; set; }
        public IBootStoreServiceHost BootStoreService { get; set; }            
        public IBootApplyServiceHost BootApplyService { get; set; }
        public IRegistryBackend RegistryBackend { get; set; }
        public ILicenseServiceHost LicenseService { get; set; }

        // boot optimizer registry key
        private readonly string _bootOptimizerRegKey;

        /// <summary>
        /// The boot optimizer key sits under the product's speed-up registry key.
        /// </summary>
        public BootProtectService()
        {
            _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
        }

        // boot protect service run task
        public BootProtectResponse Run()
        {
            // read the guard setting from registry
            var guard = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries",
                Convert.ToInt32("1")) == 1;

            // Stays zero when the guard setting or license check is off, so Run still reports
            // Success with no changes.
            uint changedItemsCount = 0;

            // check if BootProtect flag is enabled and the feature is licensed
            if (guard && ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizerProtectMyOptimizations, Container))
            {
                Log.Info(LogModule.BootProtectService, "BootProtect keep optimized entries");

                // get the optimized items and guards items for existing original
                // then reapply the changes
                changedItemsCount = CheckAndReapplyOptimizedItems();
            }
            return new BootProtectResponse { Response = EResponse.Success, ChangedItemsCount = changedItemsCount };
        }

        // get the itemIds of database store
        private List<long> GetItemIds(BootStoreLocation location)
        {
            // Only the item ids come back here; each item is loaded separately later.
            var response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = location });

            if (response.Response != EResponse.Success)
            {
                Log.Error(LogModule.BootStoreService, "BootProtect: failed to get item ids for location " + location);
                // A failed read is treated as empty, which makes the caller return zero changes
                // rather than fail.
                return new List<long>();
            }

            return response.ItemIds;
        }

        // check for any changes in the optimized items
        // and reapply them if detected
        private uint CheckAndReapplyOptimizedItems()
        {
            // optimized items database stored item ids
            var optimizedItemIds = GetItemIds(BootStoreLocation.Disabled);
            // Without optimized entries there is nothing to guard.
            if (optimizedItemIds.Count == 0)
            {
                // nothing to do
                return 0;
            }

            // original items database stored item ids
            var originalItemIds = GetItemIds(BootStoreLocation.Original);
            // Without originals no optimized entry can be matched, so nothing is reapplied.
            if (originalItemIds.Count == 0)
            {
                // no original items to compare with
                return 0;
            }

            // get and store so we don't have to retrieve for
            // every optimized item individually
            var originalItems = new List<BootStoreItem>();
            // Originals are loaded once up front so the matching loop below does not query the
            // store per optimized item; ids whose item is missing are dropped.
            foreach (var originalItemId in originalItemIds)
            {
                var item = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Original, ItemId = originalItemId }).Item;
                if (item != null)
                {
                    originalItems.Add(item);
                }
            }

            uint changedItemsCount = 0;

            // compare the optimized items with the originals
            foreach (var optimizedItemId in optimizedItemIds)
            {
                // reload the optimized item
                var optimizedItem = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Disabled, ItemId = optimizedItemId }).Item;
                // An optimized id whose item can no longer be loaded is skipped and not counted.
                if (optimizedItem == null)
                {
                    continue;
                }

                // check if the optimized has or hasn't a corresponding original
                var originalItem = originalItems.FirstOrDefault(item => item.Key == optimizedItem.Key && (item.OriginalState != optimizedItem.OptimizedState));
                // Only entries whose stored original state differs from the optimized state are
                // reapplied; keys without such an original are skipped.
                if (originalItem == null)
                {
                    // optimized item with no corresponding original
                    continue;
                }

                // get session id from username for
                // those boot items that hold a username
                var sessionId = string.IsNullOrEmpty(optimizedItem.UserName) ? 0 : UserModeHelper.GetSessionIdByUsername(optimizedItem.UserName);

                // reapply (optimize) the changes
                var response = BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs { Item = optimizedItem, SessionId = sessionId });

                // When reapplying fails, the optimized item is written back to the store.
                if (response.Response != EResponse.Success)
                {
                    // update the optimized item in database
                    var updated = BootStoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Disabled, Item = optimizedItem });
                    if (updated.Response != EResponse.Success)
                    {
                        Log.Error(LogModule.BootStoreService, string.Format("Can't update BootStoreItem with id={0}", originalItem.Id));
                    }
                }
                // Counted for every matched item that a reapply was attempted on, whether or not
                // it succeeded.
                changedItemsCount++;
            }

            return changedItemsCount;
        }
    }
}
