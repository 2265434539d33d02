/*
 * Handles one install action for a service identifier.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IInstallActionHandler
    {
        void Handle(InstallActionData installActionData, string serviceIdentifier);
    }
}
