/*
 * Returns the install action executor for an install action type.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IInstallActionExecutorProvider
    {
        IInstallActionExecutor Get(InstallActionType type);
    }
}
