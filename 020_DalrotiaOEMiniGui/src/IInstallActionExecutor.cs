/*
 * Carries out one install action for a service identifier.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IInstallActionExecutor
    {
        void Execute(InstallActionData installAction, string serviceIdentifier);
    }
}
