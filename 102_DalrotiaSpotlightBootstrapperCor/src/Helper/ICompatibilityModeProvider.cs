/*
 * Returns the compatibility mode entries of the current process as a string array.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface ICompatibilityModeProvider
    {
        string[] GetCurrentProcessCompatibilityMode();
    }
}
