/*
 * Builds the trial-to-free window and its view model from the Unity container once and shows the
 * window modally on request; if the action button was pressed when the window closes, the main
 * application starts on the dashboard page.
 */
using System;
using System.Windows;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class TrialToFreeManager
    {
        private IUnityContainer _container;
        private TrialToFreeWindow _dialog;

        /// <summary>
        /// Both types are registered as container-wide singletons under their type names and
        /// resolved by those names. An exception is logged, and if it came before the window
        /// resolved, _dialog stays null and ShowDialog does nothing.
        /// </summary>
        public TrialToFreeManager(IUnityContainer container)
        {
            _container = container;

            try
            {
                _container.RegisterType<object, TrialToFreeWindowViewModel>(typeof(TrialToFreeWindowViewModel).Name,
                                       new ContainerControlledLifetimeManager());

                _container.RegisterType<IShow, TrialToFreeWindow>(typeof(TrialToFreeWindow).Name, new ContainerControlledLifetimeManager());

                _dialog = _container.Resolve<TrialToFreeWindow>(typeof(TrialToFreeWindow).Name);
                var vm = _container.Resolve<TrialToFreeWindowViewModel>(typeof(TrialToFreeWindowViewModel).Name);
                _dialog.Container = _container;

                // The flag is read at close time, so a press made any time while the dialog was
                // open counts.
                _dialog.Closed += (sender, args) =>
                    {
                        if (vm.ActionButtonIsPressed)
                        {
                            // open GUI application
                            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe",
                                                                      Utils.AppStartPageToParam(AppStartPage.Dashboard));
                        }
                    };
            }
            catch (Exception e)
            {
                Log.Error(LogModule.UI, "Can't create TrialToFreeWindow, " + e.Message);
            }
        }

        public void ShowDialog()
        {
            if (_dialog != null)
            {
                _dialog.ShowDialog();
            }
        }
    }
}
