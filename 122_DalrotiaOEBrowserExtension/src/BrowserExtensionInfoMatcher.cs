/*
 * Keeps a lookup from browser extension IDs to service identifiers, rebuilt in full from a list of
 * service models and read one ID at a time. Only install checks of type chromeExtension or
 * firefoxExtension with a string value add entries. The clear and the rebuild happen under one
 * lock, so a lookup sees either the old map or the finished new one, never a partly built map.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtension
{
    [Export(typeof(IBrowserExtensionInfoMatcher))]
    public class BrowserExtensionInfoMatcher : IBrowserExtensionInfoMatcher
    {
        /// <summary>
        /// This map is locked, since a manifest update can race with lookups from the repository
        /// events.
        /// </summary>
        private readonly Dictionary<string, string> extensionIdServiceIdMap = new Dictionary<string, string>();

        public string GetServiceId(string extensionId)
        {
            string value;

            lock (extensionIdServiceIdMap)
            {
                if (!extensionIdServiceIdMap.TryGetValue(extensionId, out value))
                {
                    // An unknown extension ID yields null, and the event handlers in
                    // BrowserExtensions drop such events.
                    return null;
                }
            }

            return value;
        }

        public void UpdateExtensionIdsServiceIdentifierMap(List<ServiceModel> serviceModels)
        {
            lock (extensionIdServiceIdMap)
            {
                // Clearing first means extension IDs that no longer appear in any service model
                // stop resolving.
                extensionIdServiceIdMap.Clear();

                foreach (var serviceModel in serviceModels)
                {
                    AddInstallChecks(serviceModel);
                }
            }
        }

        private void AddInstallChecks(ServiceModel serviceModel)
        {
            foreach (InstallCheck check in serviceModel.InstallChecks)
            {
                if (check.Type == "chromeExtension" || check.Type == "firefoxExtension")
                {
                    var value = check.Value as string;

                    if (value != null)
                    {
                        // If two services list the same extension ID, the service that comes later
                        // in the list wins.
                        extensionIdServiceIdMap[value] = serviceModel.ServiceIdentifier;
                    }
                }
            }
        }
    }
}
