/*
 * Collects the optimized boot items that apply to a session's user and launches them after a fixed
 * delay. Start gets (file, arguments) pairs from GetDelayedItems, which reads the HKLM boot store
 * between BeginUpdate and EndUpdate. Items are kept only when their kind, user and optimized state
 * qualify. If any remain, Start sends a feature-usage tracking event, waits nine seconds and
 * shell-executes each pair in list order. Errors anywhere in Start are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    public static class BootDelayLoadHelper
    {
        private static string GetUserName(int sessionId)
        {
            UserModeHelper h = new UserModeHelper(sessionId, null);
            return h.GetUserName();
        }

        /// <summary>
        /// Reboot and Delayed items apply to every user; Logon and Scheduled items apply only when
        /// their stored user name matches, ignoring case; any other kind is rejected.
        /// </summary>
        private static bool IsValidStartupAutorunItemForUser(BootStoreItem item, string userName)
        {
            switch (item.Kind)
            {
                case BootStoreItemKind.Reboot:
                case BootStoreItemKind.Delayed:
                    return true;
                case BootStoreItemKind.Logon:
                case BootStoreItemKind.Scheduled:
                    return item.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns an empty list when BeginUpdate fails, when listing fails, or when no ids come
        /// back. An item that fails to load or does not qualify is skipped without stopping the
        /// loop.
        /// </summary>
        private static List<Tuple<string, string>> GetDelayedItems(IUnityContainer container, int sessionId)
        {
            var res = new List<Tuple<string, string>>();
            var bootStore = container.Resolve<IBootStoreServiceHost>();
            var requestArgs = new BootStoreBeginEndUpdateArgs()
            {
                Location = BootStoreLocation.HKLM
            };
            var resp0 = bootStore.BeginUpdate(requestArgs);
            if (resp0.Response != EResponse.Success)
            {
                return res;
            }

            // EndUpdate sits in finally, so once BeginUpdate has succeeded the update is closed on
            // every path, including the early return and exceptions.
            try
            {
                var requestArgs2 = new BootStoreGetClearItemsArgs()
                {
                    Location = BootStoreLocation.HKLM
                };
                var resp1 = bootStore.GetItems(requestArgs2);

                if (resp1.Response != EResponse.Success || resp1.ItemIds == null)
                {
                    return res;
                }

                // Resolved once before the loop, since every item is compared against the same
                // user.
                var userName = GetUserName(sessionId);
                foreach (long itemId in resp1.ItemIds)
                {
                    var requestArgs3 = new BootStoreGetDeleteArgs()
                    {
                        ItemId = itemId,
                        Location = BootStoreLocation.HKLM
                    };
                    var resp2 = bootStore.GetItem(requestArgs3);
                    if (
                        resp2.Response == EResponse.Success && resp2.Item != null
                        && IsValidStartupAutorunItemForUser(resp2.Item, userName)
                        && resp2.Item.OptimizedState == BootStoreItemState.Optimized
                        )
                    {
                        // Falls back to the SystemRestore value when the target file does not
                        // exist; if that value is null or blank, StartItem skips the item with a
                        // warning.
                        var filename = File.Exists(resp2.Item.TargetFile) ? resp2.Item.TargetFile : resp2.Item.SystemRestore;
                        res.Add(new Tuple<string, string>(filename, resp2.Item.TargetArgs));
                    }
                }
            }
            finally
            {
                var requestArgs4 = new BootStoreBeginEndUpdateArgs()
                {
                    Location = BootStoreLocation.HKLM
                };
                bootStore.EndUpdate(requestArgs4);
            }

            return res;
        }

        /// <summary>
        /// Item1 is the file and Item2 its arguments; they are joined with a single space into one
        /// command line for ShellExec.
        /// </summary>
        private static void StartItem(Tuple<string, string> item)
        {
            if (string.IsNullOrWhiteSpace(item.Item1))
            {
                Log.Warning(LogModule.GENERAL_INIT, "Invalid startup item, e.g. does no longer exist");
                return;
            }
            Log.Verbose(LogModule.GENERAL_INIT, "Start delayed: " + item.Item1);
            ProcessLauncher.ShellExec(item.Item1 + " " + item.Item2);            
        }

        /// <summary>
        /// Does nothing when the container is null, when no tracking host is registered, or when
        /// the tracker returns no data for the boot optimizer feature.
        /// </summary>
        private static void UpdateMixpanelProfile(IUnityContainer container)
        {
            if (container != null && container.IsRegistered<IMixpanelServiceHost>())
            {
                var mixPanelHost = container.Resolve<IMixpanelServiceHost>();
                var mixpanelData = FeatureUsedTracker.GetMixpanelData(FeatureUsedFeature.BootOptimizer);
                if (mixpanelData != null)
                {
                    mixPanelHost.SendEvent(new MixpanelSendEventArgs(mixpanelData.EventName, mixpanelData.EventKey, mixpanelData.EventValue));
                }
            }
        }

        public static void Start(IUnityContainer container, int sessionId)
        {
            try
            {
                var itemsToStart = GetDelayedItems(container, sessionId);

                // With nothing to start, no event is sent and no delay is taken.
                if (!itemsToStart.Any())
                {
                    return;
                }

                UpdateMixpanelProfile(container);
                // Fixed 9000 ms pause; after it the items are launched one after another in list
                // order.
                Thread.Sleep(9000);
                foreach (var item in itemsToStart)
                {
                    StartItem(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.GENERAL_INIT, "Unknown error starting delayed load items: " + ex.Message);
            }
        }
    }
}
