/*
 * Builds an in-memory table that says, for each product id and license feature name, whether that
 * feature is supported. GetEntry looks features up in it. Load has to run first: before Load, or
 * after Unload, every lookup returns NotSupported. Product 1 supports only a listed subset of
 * features, and product 2 supports every LicenseFeature value.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    public class LicenseFeatureStoreBackend : ILicenseFeatureStoreBackend
    {
        /// <summary>
        /// The outer key is the product id (1 or 2 after Load) and the inner key is the feature's
        /// enum name from ToString, which is case-sensitive.
        /// </summary>
        private Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>> _table;

        /// <summary>
        /// Builds a fresh table on each call, so calling it again replaces the previous table.
        /// </summary>
        public void Load()
        {
            Dictionary<string, LicenseFeatureStoreEntry> antivirusFeatures = new Dictionary<string, LicenseFeatureStoreEntry>();
            // Every enum value starts as NotSupported, so any feature not switched on below stays
            // unsupported for product 1.
            foreach (var licenseFeature in Enum.GetValues(typeof(LicenseFeature)))
            {
                antivirusFeatures.Add(licenseFeature.ToString(), LicenseFeatureStoreEntry.NotSupported);
            }

            // Set here the Antivirus license features that are supported
            antivirusFeatures[LicenseFeature.GamingOptimizer.ToString()] = LicenseFeatureStoreEntry.Supported;
            // Indexer assignment overwrites the NotSupported default that is already present,
            // rather than adding a second key.
            antivirusFeatures[LicenseFeature.Autorun.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.Services.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.Realtime.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.ContextMenu.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.ApplicationUpdates.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.ProcessExplorer.ToString()] = LicenseFeatureStoreEntry.Supported;
            antivirusFeatures[LicenseFeature.GamingMode.ToString()] = LicenseFeatureStoreEntry.Supported;

            Dictionary<string, LicenseFeatureStoreEntry> optimizerFeatures = new Dictionary<string, LicenseFeatureStoreEntry>();

            // All the features are by default supported for Optimizer
            foreach (var licenseFeature in Enum.GetValues(typeof(LicenseFeature)))
            {
                optimizerFeatures.Add(licenseFeature.ToString(), LicenseFeatureStoreEntry.Supported);
            }

            // The field is assigned only once both inner dictionaries are completely filled.
            this._table = new Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>>
            {
                {1, antivirusFeatures}, {2, optimizerFeatures}
            };
        }

        public void Unload()
        {
            // Once this runs, GetEntry answers NotSupported for every query until Load runs again.
            this._table = null;
        }

        /// <summary>
        /// The three checks stop a KeyNotFoundException. For example, GetEntry(3, "Autorun") and
        /// GetEntry(1, "autorun") both return NotSupported.
        /// </summary>
        public LicenseFeatureStoreEntry GetEntry(int productId, string featureName)
        {
            if (this._table != null && this._table.ContainsKey(productId) && this._table[productId].ContainsKey(featureName))
            {
                return this._table[productId][featureName];
            }

            // return default store entry: not supported
            return LicenseFeatureStoreEntry.NotSupported;
        }
    }
}
