namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Removes legacy Dalrotia start menu entries and the current Dalrotia entry.
    /// </summary>
    public interface IStartMenuCleaner
    {
        void CleanLegacyDalrotiaEntries();

        void RemoveDalrotiaEntry();
    }
}
