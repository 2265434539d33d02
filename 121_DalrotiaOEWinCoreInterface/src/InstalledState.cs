namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Installed states.
    /// </summary>
    public enum InstalledState
    {
        /// <summary>
        /// Values are explicit, so a stored or transmitted number keeps its meaning if members are
        /// reordered.
        /// </summary>
        NotInstalled = 0,
        Installed = 1,
    }
}
