namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    /// <summary>
    /// Defines when an uninstall is performed.
    /// </summary>
    public enum UninstallCondition
    {
        /// <summary>
        /// Uninstall runs regardless of earlier results.
        /// </summary>
        Always,
        /// <summary>
        /// Uninstall runs only when all earlier steps succeeded.
        /// </summary>
        WhenAllPreviousSucceeded
    }
}
