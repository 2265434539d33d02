/*
 * String keys that name the features. Five of them share names with FeatureDefaults fields, and a
 * key and a default together match the featureName and defaultValue parameters of
 * IFeature.IsEnabled.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public static class FeatureKeys
    {
        /// <summary>
        /// This key and IntegratedFirewallSdk have no FeatureDefaults field, so IsEnabled callers
        /// must pass a default of their own.
        /// </summary>
        public const string IntegratedProtectionSdk = "IntegratedProtectionSdk";
        public const string IntegratedSettings = "IntegratedSettings";
        public const string IntegratedBackendCommunication = "IntegratedBackendCommunication";
        public const string IntegratedOpswatSdk = "IntegratedOpswatSdk";
        public const string IntegratedFirewallSdk = "IntegratedFirewallSdk";
        public const string AntivirusMigrationToProtectionSdk = "AntivirusMigrationToProtectionSdk";
        public const string DalrotiaClientMigration = "DalrotiaClientMigration";
    }
}
