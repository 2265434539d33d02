/*
 * Identifies which installer bundle is running and classifies it by bundle ID. The ID comes from
 * the setup file name when that has one, otherwise from the BundleId registry value, and is cached
 * on first read. BundleType looks that ID up in a table built once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IBundleDetails))]
    public class BundleDetails : IBundleDetails
    {
        private readonly Dictionary<string, BundleType> _bundlesTypesMap;
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
        private readonly ICommonDalrotiaRegistry _registry;
        private string _bundleId;

        public BundleDetails(
            ISetupFileNameInfoProvider setupFileNameInfoProvider,
            ICommonDalrotiaRegistry registry)
        {
            // Groups IDs by bundle type for readability; IDs not listed here classify as Default.
            var bundlesTypesMap = new Dictionary<BundleType, string[]>
            {
                [BundleType.SoftwareUpdater] = new[]
                {
                    "swu",
                    "swoe0",
                    "swoe1",
                    "swup0",
                },
                [BundleType.Vpn] = new[]
                {
                    "trvpn",
                    "avpa0",
                    "vpbe0",
                    "avpp0",
                    "vpnwn",
                    "avpn0",
                    "vpnb0",
                },
                [BundleType.Speedup] = new[]
                {
                    "assu0",
                    "asu80",
                    "asu70",
                    "asu50",
                    "asu60",
                }
            };

            // Inverts the table to map ID to type, ignoring case, so "VPNWN" maps to Vpn; an ID
            // listed under two types would make ToDictionary throw here.
            _bundlesTypesMap = bundlesTypesMap
                .SelectMany(pair => pair.Value.Select(id => new KeyValuePair<string, BundleType>(id, pair.Key)))
                .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);

            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _registry = registry;
        }

        public string BundleId
        {
            get
            {
                if (_bundleId != null)
                {
                    return _bundleId;
                }
                var bundleIdFromSetup = _setupFileNameInfoProvider.SetupFileNameInfo.BundleId;

                // An empty string result is cached too, so neither source is consulted again for
                // this instance.
                _bundleId = string.IsNullOrEmpty(bundleIdFromSetup)
                    ? _registry.Read("BundleId", string.Empty)
                    : bundleIdFromSetup;

                return _bundleId;
            }
        }

        /// <summary>
        /// For example, "asu70" gives Speedup, while an unknown or empty ID gives Default.
        /// </summary>
        public BundleType BundleType => _bundlesTypesMap.TryGetValue(BundleId, out var bundleType) ? bundleType : BundleType.Default;
    }
}
