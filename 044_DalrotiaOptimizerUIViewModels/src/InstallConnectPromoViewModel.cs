/*
 * Backs a promotion overlay that offers to install a companion application through the utils
 * service. The install command hides the overlay, then starts the setup executable with
 * administrator rights only when the service reports the application absent and no setup process
 * running. CanShow uses the same installed check, so the promo is offered only while the
 * application is missing. The setup parameters add a launcher language taken from the current UI
 * culture when that culture can be matched.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Globalization;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class InstallConnectPromoViewModel : ViewModel2, ICanShow
    {
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public ICommand InstallCommand
        {
            get
            {
                return GetCommand("InstallCommand", () =>
                {
                    var mainWindow = Container.Resolve<INewFeatureOverlay>("MainWindow");
                    mainWindow.HideNewFeature();

                    // Both checks guard against a second installation. Each helper reads a failed
                    // service call as false, so an unreachable service does not block the launch.
                    if (IsConnectInstalled() == false && IsConnectInstallationActive() == false)
                    {
                        UtilsService.ExecuteAsAdmin(new UtilsExecutionArgs()
                        {
                            Executable =  "DalrotiaConnectSetup.exe",
                            Parameters =  GetConnectInstallParams()
                        });
                    }
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    var mainWindow = Container.Resolve<INewFeatureOverlay>("MainWindow");
                    mainWindow.HideNewFeature();
                });
            }
        }

        public bool CanShow()
        {
            return (IsConnectInstalled() == false);
        }

        private bool IsConnectInstalled()
        {
            UtilsResultBoolResponse response = UtilsService.IsConnectInstalled();
            // A true result needs both a successful response and a true value. Any failure status
            // therefore reads as not installed, and CanShow then offers the promo.
            return response.Response == EResponse.Success && response.Value;
        }

        private bool IsConnectInstallationActive()
        {
            UtilsResultBoolResponse response = UtilsService.GetProcessRunning(new UtilsGetProcessRunningArgs()
            {
                Name = "DalrotiaConnectSetup.exe"
            });

            return response.Response == EResponse.Success && response.Value;
        }

        private string GetConnectInstallParams()
        {
            string defaultParams = "/VerySilent";

            try
            {
                var currentCultureCode = Language.GetCurrentLanguage().CultureCode;
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

                // The match compares the full culture name without regard to case, and only the
                // two-letter language is passed to the setup. A current code of "de-de" matches
                // culture "de-DE" and yields "/VerySilent -LauncherLanguage=de".
                foreach (var culture in cultures)
                {
                    if (culture.Name.ToLowerInvariant().Equals(currentCultureCode.ToLowerInvariant()))
                    {
                        return string.Format("{0} -LauncherLanguage={1}", defaultParams, culture.TwoLetterISOLanguageName);
                    }
                }
                
            }
            catch (Exception)
            {
                // Do nothing, this exception is ok.
            }

            // Reached when no specific culture matches or the lookup threw, so the setup then runs
            // with only the silent switch.
            return defaultParams;
        }
    }
}
