namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// The default on or off state for each feature. These are consts, so their values are copied
    /// into the code that uses them when it is compiled, and changing one requires rebuilding that
    /// code.
    /// </summary>
    public static class FeatureDefaults
    {
        public const bool IntegratedSettings = false;
        
        public const bool IntegratedBackendCommunication = false;
        
        public const bool IntegratedOpswatSdk = false;

        public const bool AntivirusMigrationToProtectionSdk = true;

        public const bool DalrotiaClientMigration = false;
    }
}
