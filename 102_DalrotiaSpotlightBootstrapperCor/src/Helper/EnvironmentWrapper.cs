using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Registered with DryIoc as IEnvironment so tests can substitute fixed folder paths.
    /// </summary>
    [ExportEx(typeof (IEnvironment))]
    public class EnvironmentWrapper : IEnvironment
    {
        public string GetFolderPath(System.Environment.SpecialFolder specialFolder)
        {
            return System.Environment.GetFolderPath(specialFolder);
        }
    }
}
