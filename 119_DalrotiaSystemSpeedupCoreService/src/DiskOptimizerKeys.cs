namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Contains the keys for the settings managed by the Disk Optimizer
    /// </summary>
    public static class DiskOptimizerKeys
    {
        #region "Member Vars"

        /// <summary>
        /// Settings key for the active profile.
        /// </summary>
        public const string ActiveProfile = "ActiveProfile";

        #endregion
    }
}
