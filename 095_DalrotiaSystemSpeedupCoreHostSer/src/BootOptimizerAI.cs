/*
 * Builds and sends device events about boot optimization. SendOptimizationEvent first checks that
 * a startup snapshot exists, then PreparePayload gets merged boot store items from
 * ReadCurrentStartupFromDb and formats them as a JSON fragment, which TriggerSend passes to the
 * event service. SendRebootEvent sends a separate event carrying only a reboot duration.
 * Collaborators are property-injected through Unity's Dependency attribute, so they must be set
 * before any public method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class BootOptimizerAI : IBootOptimizerAI
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }

        [Dependency]
        public IAcpService AcpService { get; set; }


        #region ACP Eventing helpers

        /// <summary>
        /// Strips exactly one trailing ", " separator and returns any other string unchanged, e.g.
        /// "a, b, " becomes "a, b".
        /// </summary>
        protected static string RemoveEndingKomma(string str)
        {
            if (!str.EndsWith(", "))
                return str;

            return str.Substring(0, str.Length - 2);
        }

        private string PreparePayload()
        {
            // Placeholders are filled with string.Replace rather than string.Format, because the
            // literal JSON braces in this template would make Format throw.
            string appDataString = " { \"name\": \"{0}\", \"before\": \"{1}\", \"after\": \"{2}\" }";

            // read before-and-after states
            List<BootStoreItem> items = ReadCurrentStartupFromDb();
            // A null result means a store read failed, and an empty list means there is nothing to
            // report; both give null, which callers treat as "no payload".
            if(items == null || !items.Any())
            {
                Log.Warning(LogModule.Service, "no boot optimizer info");
                return null;
            }


            string appDataEntry;
            string payload = "";
            foreach (var item in items)
            {
                appDataEntry = appDataString.Replace("{0}", item.Title);
                // States are written as their int values in quotes, e.g. OriginalState 2 and
                // OptimizedState 0 give "before": "2", "after": "0".
                appDataEntry = appDataEntry.Replace("{1}", ((int)item.OriginalState).ToString());
                appDataEntry = appDataEntry.Replace("{2}", ((int)item.OptimizedState).ToString());
                // Every entry gets a trailing separator, and the last one is trimmed after the
                // loop.
                payload += appDataEntry + ", ";
            }
            payload = RemoveEndingKomma(payload);


            // The result is a key/value fragment without enclosing braces, e.g. "bodata": {
            // "app_status": [ {...}, {...} ] }.
            return @"""bodata"": { ""app_status"": [ {0} ] }".Replace("{0}", payload);
        }

        /// <summary>
        /// Takes the items in the Delete location as the base list, then overwrites each one's
        /// OriginalState with the OptimizedState of the Original-location item that has the same
        /// Key. It returns null if either id listing fails, and drops ids whose item fetch returns
        /// nothing. Original-location items with no matching key are ignored.
        /// </summary>
        private List<BootStoreItem> ReadCurrentStartupFromDb()
        {
            // get all items persisted right now before applying the new optimization
            var allItemsResponse = BootStoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Delete
            });
            if (allItemsResponse.ItemIds == null)
            {
                Log.Warning(LogModule.Service, "BootStoreService get found items failed");
                return null;
            }
            var foundItems = allItemsResponse.ItemIds
                .Select(id => 
                {
                    var itemResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs { ItemId = id, Location = BootStoreLocation.Delete });
                    if (itemResponse.Item == null)
                    {
                        Log.Warning(LogModule.Service, "Item not found in store: " + id);
                        return null;
                    }
                    return itemResponse.Item;
                })
                .Where(i => i != null)
                .ToList();

            // get the same data set, as it was after applying the new optimization
            allItemsResponse = BootStoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.Original
            });
            if (allItemsResponse.ItemIds == null)
            {
                Log.Warning(LogModule.Service, "BootStoreService get optimized items failed");
                return null;
            }
            var optimizedItems = allItemsResponse.ItemIds
                .Select(id =>
                {
                    var itemResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs { ItemId = id, Location = BootStoreLocation.Original });
                    if (itemResponse.Item == null)
                    {
                        Log.Warning(LogModule.Service, "Item not found in store: " + id);
                        return null;
                    }
                    return itemResponse.Item;
                })
                .Where(i => i != null)
                .ToList();

            // update the current OriginalState values, with the optimized ones
            foreach (var optimizedItem in optimizedItems)
            {
                // Only the first item with a matching Key is updated, so any duplicate keys in the
                // base list keep their own state.
                var itemToUpdate = foundItems.FirstOrDefault(i => i.Key == optimizedItem.Key);
                if (itemToUpdate != null)
                {
                    itemToUpdate.OriginalState = optimizedItem.OptimizedState;
                }
            }

            // cleanup helper lists
            optimizedItems.Clear();
            return foundItems;
        }


        /// <summary>
        /// Overridable send step: a null payload means preparation failed, so it is logged and no
        /// event goes out.
        /// </summary>
        protected virtual void TriggerSend(string payload)
        {
            if (payload == null) // there was a problem to get the data
            {
                Log.Info(LogModule.Service, "TriggerSend no payload");
                return;
            }

            // send event
            AcpService.SendDeviceEvent("Speedup_bootoptimizer_optimization", payload);
        }

        #endregion

        #region IBootOptimizerAI Members

        /// <summary>
        /// The payload is a bare fragment, e.g. 42 seconds gives "duration":42.
        /// </summary>
        public void SendRebootEvent(uint durationInSeconds)
        {
            // send event
            AcpService.SendDeviceEvent("Speedup_reboot_completed", @"""duration"":" + durationInSeconds);
        }

        public void SendOptimizationEvent()
        {
            Log.Spam(LogModule.Service, "SendOptimizationEvent");

            // get the last snapshot creation time
            var snapshotsResponse = Container.Resolve<IRestoreServiceHost>().GetSnapshots(new RestoreGetSnapshotsArgs {RestoreType = RestoreType.startup});
            // Picks the newest snapshot by CreationTime. An empty list gives null, and the event
            // is skipped. The snapshot only gates sending and supplies the time for the log line;
            // it is not part of the payload.
            var lastSnapshot = snapshotsResponse.Snapshots
                .OrderByDescending(s => s.CreationTime)
                .FirstOrDefault();

            if (lastSnapshot == null)
            {
                Log.Warning(LogModule.Service, "no snapshot");
                return;
            }
            // read appropriate data from the changes that were just made
            string payload = PreparePayload();
            if (payload == null)
            {
                Log.Warning(LogModule.Service, "bad snapshot");
                return;
            }
            Log.Info(LogModule.Service, "TriggerSend " + lastSnapshot.CreationTime.DbgStr() + " -  data: " + payload);

            TriggerSend(payload);
        }
        #endregion
    }
}
