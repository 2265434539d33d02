/*
 * Reads the active power scheme and the scheme list as strings, and sets the active scheme.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IPowerSchemeManagerBackend
    {
        string GetActiveScheme();
        string GetSchemeList();
        void SetActiveScheme(string scheme);
    }
}
