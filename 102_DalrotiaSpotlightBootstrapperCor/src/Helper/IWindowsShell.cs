namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IWindowsShell
    {
        /// <summary>
        /// Starts the process at normal rights even when setup runs elevated.
        /// </summary>
        void ExecuteUnElevated(string fileName, string arguments);
    }
}
