/*
 * Puts the special-folder path lookup behind an interface so it can be replaced.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IEnvironment
    {
        string GetFolderPath(System.Environment.SpecialFolder specialFolder);
    }
}
