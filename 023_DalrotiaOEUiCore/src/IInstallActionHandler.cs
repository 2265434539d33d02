using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// This class should handle install actions.
    /// </summary>
    public interface IInstallActionHandler
    {
        /// <summary>
        /// Rejects a null action or a null or unparsable type.
        /// </summary>
        void Handle(InstallActionData installActionData, string serviceIdentifier, string deploySource);
    }
}
