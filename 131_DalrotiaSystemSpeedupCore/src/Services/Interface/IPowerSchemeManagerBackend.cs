/*
 * Reads and sets the active power scheme and overlay scheme as strings. The scheme list comes back
 * as a single string.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPowerSchemeManagerBackend
    {
        string GetActiveScheme();
        string GetSchemeList();
        void SetActiveScheme(string scheme);
        bool GetActiveOverlayScheme(out string scheme);
        bool SetActiveOverlayScheme(string scheme);
    }
}
