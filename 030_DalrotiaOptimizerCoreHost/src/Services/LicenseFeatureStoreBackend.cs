namespace Dalrotia.Optimizer.Core.Host.Services
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Host.Interfaces;
    using Dalrotia.Optimizer.Core.Services.Interface;

    /// <summary>
    /// License Feature Store Backend class.
    /// </summary>
    public class LicenseFeatureStoreBackend : ILicenseFeatureStoreBackend
    {
        /// <summary>
        /// License store table.
        /// </summary>
        private Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>> _table;

        /// <summary>
        /// Loads the license feature store backend.
        /// </summary>
        public void Load()
        {
            // The free product starts with every feature hidden, and only the features listed
            // below are made visible.
            var free = new Dictionary<string, LicenseFeatureStoreEntry>();
            // Keys are the enum names, so GetEntry must be called with the exact name, case
            // included.
            foreach (var vfeature in Enum.GetValues(typeof(LicenseFeature)))
            {
                free[vfeature.ToString()] = LicenseFeatureStoreEntry.Alwayshide;
            }

            // Ipm
            free[LicenseFeature.Ipm.ToString()]                 = LicenseFeatureStoreEntry.Visible;

            // Firewall
            free[LicenseFeature.Firewall.ToString()]            = LicenseFeatureStoreEntry.Visible;

            // BrowserProtection
            free[LicenseFeature.BrowserProtection.ToString()]   = LicenseFeatureStoreEntry.Visible;
            
            // DuplicateFinder
            free[LicenseFeature.DuplicateFinder.ToString()]     = LicenseFeatureStoreEntry.Visible;

            // FileEncryption
            free[LicenseFeature.FileEncryption.ToString()]      = LicenseFeatureStoreEntry.Visible;

            // SecureDelete
            free[LicenseFeature.SecureDelete.ToString()]        = LicenseFeatureStoreEntry.Visible;

            // VaultTransfer
            free[LicenseFeature.VaultTransfer.ToString()]       = LicenseFeatureStoreEntry.Visible;

            // ExploitProtection
            free[LicenseFeature.ExploitProtection.ToString()]   = LicenseFeatureStoreEntry.Visible;

            // The trial product shows every feature.
            var trial = new Dictionary<string, LicenseFeatureStoreEntry>();
            foreach (var vfeature in Enum.GetValues(typeof(LicenseFeature)))
            {
                trial[vfeature.ToString()] = LicenseFeatureStoreEntry.Visible;
            }

            // Product 1 is free and 2 is trial; any other id gets no entry and so falls to
            // Alwayshide in GetEntry.
            _table = new Dictionary<int, Dictionary<string, LicenseFeatureStoreEntry>>
            {
                { 1, free },
                { 2, trial }
            };             
        }

        /// <summary>
        /// Unloads the license feature store backend.
        /// </summary>
        public void Unload()
        {
            _table = null;
        }

        /// <summary>
        /// Gets an entry for a given feature and product. If feature or product is not listed, the feature is always hidden
        /// </summary>
        /// <param name="productId">product id</param>
        /// <param name="featureName">feature name</param>
        /// <returns>license</returns>
        public LicenseFeatureStoreEntry GetEntry(int productId, string featureName)
        {
            // Before Load or after Unload the table is null, so every lookup returns Alwayshide.
            if (_table != null
                && _table.ContainsKey(productId) 
                && _table[productId].ContainsKey(featureName))
            {
                return _table[productId][featureName];
            }
            
            return LicenseFeatureStoreEntry.Alwayshide;
        }
    }
}
