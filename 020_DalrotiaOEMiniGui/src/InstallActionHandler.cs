/*
 * Runs an install action by checking its data, turning its Type text into an InstallActionType,
 * and passing the data with the service identifier to the executor that the provider returns for
 * that type.
 */
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class InstallActionHandler : IInstallActionHandler
    {
        private readonly IInstallActionExecutorProvider installActionExecutorProvider;

        public InstallActionHandler(IInstallActionExecutorProvider installActionExecutorProvider)
        {
            this.installActionExecutorProvider = installActionExecutorProvider;
        }

        public void Handle(InstallActionData installActionData, string serviceIdentifier)
        {
            // Validation comes first, so a null action or a null Type fails with a named argument
            // before parsing is attempted.
            ValidateArguments(installActionData);

            InstallActionType type = EnumUtils<InstallActionType>.Parse(installActionData.Type, true);

            IInstallActionExecutor actionExecutor = installActionExecutorProvider.Get(type);
            actionExecutor.Execute(installActionData, serviceIdentifier);
        }

        private void ValidateArguments(InstallActionData installActionData)
        {
            ArgumentValidator.VerifyNotNull(installActionData, "installActionData");
            ArgumentValidator.VerifyNotNull(installActionData.Type, "installActionData.type");
        }
    }
}
