namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Indicates if 'spotlight' is running.
    /// </summary>
    public interface ISpotlightDetector
    {
        /// <summary>
        /// Returns true if 'spotlight' is detected on the system, false if not.
        /// </summary>
        bool IsActive();
    }
}
