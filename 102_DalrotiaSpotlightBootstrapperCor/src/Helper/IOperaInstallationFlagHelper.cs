/*
 * Declares two settable boolean flags, named for enabling and recording Opera installation.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IOperaInstallationFlagHelper
    {
        bool IsOperaInstallationEnabled { get; set; }

        bool HasOperaBeenInstalled { get; set; }
    }
}
