using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// This interface defines an object which returns an instance of InstallActionExecutor
    /// for a specific type.
    /// </summary>
    public interface IInstallActionExecutorProvider
    {
        /// <summary>
        /// Callers may get the same executor back on every call for a given type.
        /// </summary>
        IInstallActionExecutor Get(InstallActionType type);
    }
}
