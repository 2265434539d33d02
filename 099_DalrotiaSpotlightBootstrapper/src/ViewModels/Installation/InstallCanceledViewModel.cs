/*
 * Closes the installer after a cancellation, choosing the exit code from the shared installation
 * state. Close calls Complete on that state first and only then reads State, so the code reflects
 * the state after Complete.
 */
using System;
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(InstallCanceledViewModel))]
    internal sealed class InstallCanceledViewModel : ViewModelBase, IClosable
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IInstallationState _installationState;

        public InstallCanceledViewModel(
            IMainWindowHelper mainWindowHelper,
            IInstallationState installationState)
        {
            _mainWindowHelper = mainWindowHelper;
            _installationState = installationState;
            CloseCommand = new RelayCommand(Close);
        }

        public ICommand CloseCommand { get; }

        public void Close()
        {
            _installationState.Complete();
            _mainWindowHelper.Close(GetExitCode());
        }

        private ExitCode GetExitCode()
        {
            // Running counts as cancelled here: a close while the state is still Running exits
            // with Cancel. A State outside the four listed values makes Close throw
            // ArgumentOutOfRangeException, after Complete has already run.
            switch (_installationState.State)
            {
                case InstallationState.Running:
                case InstallationState.Cancelled:
                    return ExitCode.Cancel;
                case InstallationState.Error:
                    return ExitCode.Failure;
                case InstallationState.Successful:
                    return ExitCode.Success;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
