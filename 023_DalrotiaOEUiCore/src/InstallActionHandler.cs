/*
 * Turns raw install action data into a typed action and passes it to the executor the provider
 * returns. Validation runs first, so null data or a null Type string fails before parsing.
 */
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// This class handles install actions.
    /// </summary>
    public class InstallActionHandler : IInstallActionHandler
    {
        private readonly IInstallActionExecutorProvider installActionExecutorProvider;

        public InstallActionHandler(IInstallActionExecutorProvider installActionExecutorProvider)
        {
            this.installActionExecutorProvider = installActionExecutorProvider;
        }

        public void Handle(InstallActionData installActionData, string serviceIdentifier, string deploySource)
        {
            ValidateArguments(installActionData);

            // The string Type field becomes an InstallActionType; for example, "Uri" maps to
            // InstallActionType.Uri and then selects the URI executor.
            InstallActionType installActionType = EnumUtils<InstallActionType>.Parse(installActionData.Type, true);
            IInstallActionExecutor installActionExecutor = installActionExecutorProvider.Get(installActionType);
            // The service identifier and deploy source are passed through unchanged; this handler
            // never checks them.
            installActionExecutor.Execute(installActionData, serviceIdentifier, deploySource);
        }

        private void ValidateArguments(InstallActionData installActionData)
        {
            ArgumentValidator.VerifyNotNull(installActionData, "installActionData");
            ArgumentValidator.VerifyNotNull(installActionData.Type, "installActionData.type");
        }
    }
}
