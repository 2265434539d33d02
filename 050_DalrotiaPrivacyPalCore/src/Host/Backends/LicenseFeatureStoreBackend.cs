/*
 * Holds an in-memory table that maps a product id to a map of feature name to
 * LicenseFeatureStoreEntry, built by Load from every LicenseFeature value. Id 1 maps each feature
 * to Disabled and id 2 maps each feature to Enabled. GetEntry answers Disabled for any other id or
 * name.
 */
using System;
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class LicenseFeatureStoreBackend : ILicenseFeatureStoreBackend
    {
        private Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>> _table;

        public void Load()
        {
            var productFeatures = new Dictionary<string, LicenseFeatureStoreEntry>();
            foreach (var feature in Enum.GetValues(typeof(LicenseFeature)))
            {
                productFeatures.Add(feature.ToString(), LicenseFeatureStoreEntry.Disabled);
            }

            var freeFeatures = new Dictionary<string, LicenseFeatureStoreEntry>();
            foreach (var feature in Enum.GetValues(typeof(LicenseFeature)))
            {
                freeFeatures.Add(feature.ToString(), LicenseFeatureStoreEntry.Enabled);
            }

            _table = new Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>>
            {
                {1, productFeatures},
                {2, freeFeatures},
            };
        }

        public void Unload()
        {
            _table = null;
        }

        /// <summary>
        /// Load must run first, because before Load or after Unload _table is null and this lookup
        /// throws. Names must match the enum's ToString text exactly, since the dictionaries use
        /// the default ordinal comparer.
        /// </summary>
        public LicenseFeatureStoreEntry GetEntry(int productId, string featureName)
        {
            if (_table.ContainsKey(productId) && _table[productId].ContainsKey(featureName))
            {
                return _table[productId][featureName];
            }

            return LicenseFeatureStoreEntry.Disabled;
        }
    }
}
