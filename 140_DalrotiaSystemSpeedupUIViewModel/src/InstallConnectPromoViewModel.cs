/*
 * Runs the view model behind an overlay that offers to install a separate setup program. The
 * install command first hides the overlay, then starts the setup executable with administrator
 * rights only if the program is not installed and its setup process is not already running. The
 * cancel command only hides the overlay. CanShow hides the offer once the program is installed.
 * Each service query counts as true only when the call succeeds and its value is true.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class InstallConnectPromoViewModel : ViewModel2, ICanShow
    {
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// Provides access to all texts on the page.
        /// </summary>
        public dynamic Texts
        {
            get
            {
                // Resolved from the container on every read rather than cached in a field.
                return Container.Resolve<Localization>();
            }
        }

        public ICommand InstallCommand
        {
            get
            {
                return GetCommand("InstallCommand",
                    () =>
                    {
                        // The overlay is hidden before any checks, so it closes even when no
                        // installation is started.
                        var overlayService = Container.Resolve<INewFeatureOverlay>("MainWindow");
                        overlayService.HideNewFeature();
                        // A running setup process blocks a second launch.
                        if (IsConnectInstalled() == false &&
                            IsConnectInstallationActive() == false)
                        {
                            UtilsService.ExecuteAsAdmin(
                                new UtilsExecutionArgs
                                    {
                                        Executable = "DalrotiaConnectSetup.exe",
                                        Parameters = GetConnectInstallParams()
                                    });
                        }
                    });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand",
                    () =>
                    {
                        var overlayService = Container.Resolve<INewFeatureOverlay>("MainWindow");
                        overlayService.HideNewFeature();
                    });
            }
        }

        public bool CanShow()
        {
            return !IsConnectInstalled();
        }

        private bool IsConnectInstalled()
        {
            var result = UtilsService.IsConnectInstalled();
            // A failed query counts as not installed, so CanShow then returns true and the install
            // command may launch setup.
            return result.Response == EResponse.Success && result.Value;
        }

        private bool IsConnectInstallationActive()
        {
            var args = new UtilsGetProcessRunningArgs { Name = "DalrotiaConnectSetup.exe" };
            var serviceResult = UtilsService.GetProcessRunning(args);
            // A failed query counts as no setup running.
            return serviceResult.Response == EResponse.Success && serviceResult.Value;
        }

        private string GetConnectInstallParams()
        {
            try
            {
                var languageCode = Language.GetCurrentLanguage().CultureCode;
                // Compares names case-insensitively, so a code "de-de" matches culture "de-DE" and
                // yields "/VerySilent -LauncherLanguage=de".
                foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    if (culture.Name.ToLowerInvariant().Equals(languageCode.ToLowerInvariant()))
                    {
                        return string.Format("{0} -LauncherLanguage={1}", "/VerySilent", culture.TwoLetterISOLanguageName);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when no specific culture matches or any exception occurs, such as a null
            // culture code; setup then runs silently without a language argument.
            return "/VerySilent";
        }
    }
}
