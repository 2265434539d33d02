namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Service states 0 to 3, where Unknown is 0 and so is the default value.
    /// </summary>
    public enum ServiceStatus
    {
        Unknown,

        Running,

        NotRunning,

        NotInstalled
    }
}
