/*
 * Hosts the service's message loop. The constructor creates a named message window whose close
 * message ends the loop. It then raises the thread pool minimum and brings up the services from
 * the Unity container in a fixed order. Application.Run drives the loop with this context until
 * ExitThreadCore is called.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.Acp;
using Dalrotia.PrivacyPal.Core.Host.Utilities;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Service
{
   public class AppContext : ApplicationContext
   {
      private readonly IUnityContainer _container;
      private CustomWindow _customWindow;

      public AppContext(UnityContainer container)
      {
         _container = container;
         _customWindow = new CustomWindow("DalrotiaPrivacyPalService", "DalrotiaPrivacyPalService");
         _customWindow.ExitMessage += (sender, args) =>
         {
            Log.Verbose(LogModule.PrivacyPalCommonModule, "Received CLOSE message, exiting application");
            // ExitThreadCore ends the message loop, so Application.Run in the caller returns.
            ExitThreadCore();
         };
         Log.Verbose(LogModule.PrivacyPalCommonModule, "Message window created: " + _customWindow.WindowHandle);

         // Called before InitializeServices, so the raised minimum is already in place when the
         // services start.
         UpdateThreadPoolSize();
         InitializeServices();
      }

      private void InitializeServices()
      {
         try
         {
            Log.Verbose(LogModule.PrivacyPalServiceModule, "Initializing services");
            //exception handler
            _container.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName,
                                                  new ContainerControlledLifetimeManager());
            // The module is registered under its full type name as a container-held singleton and
            // then resolved by that same name, so the two names must match.
            var exceptionModule = _container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName);
            ((Infrastructure.Exception.Module)exceptionModule).Initialize(false);

            var hostModule = _container.Resolve<Core.Host.Module>();
            hostModule.Initialize();

            var connectionService = _container.Resolve<IConnectionServiceHost>();
            // The connection host is started on a named pipe before the ACP and license services
            // are set up.
            connectionService.Start(new ConnectionStartArgs
            {
               PipeName = "PrivacyPalHostConnectionService"
            });

            Log.Info(LogModule.PrivacyPalServiceModule, "Connection started");

            var acpService = _container.Resolve<IAcpService>();
            acpService.Init("privacypal", TaskDelay.Get(TaskDelayItem.AcpInitDelay), true);

            var licenseService = _container.Resolve<ILicenseServiceHost>();
            licenseService.Init();

            // The validation is handed to TaskFactory under this method's name. It waits the
            // configured delay before resolving the license host again.
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
               Thread.Sleep(TaskDelay.Get(TaskDelayItem.LicenseValidationDelay));

               _container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs { OnlyUserData = false });
            });

            Log.Info(LogModule.PrivacyPalServiceModule, "Host started");
         }
         catch (System.Exception e)
         {
            // Any failure skips the remaining steps and is only logged; the constructor still
            // returns and the context still runs.
            Log.Error(LogModule.PrivacyPalHostModule, "InitializeServices error: " + e.Message);
         }
      }

      private void UpdateThreadPoolSize()
      {
         int workerThreads, completionPortThreads;
         ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
         // For example, a minimum of 8 worker threads becomes 68; the completion port minimum is
         // kept.
         Log.Info(LogModule.PrivacyPalHostModule, "UpdateMinThreadPoolSize: " + workerThreads + " -> " + (workerThreads + 60));
         ThreadPool.SetMinThreads(workerThreads + 60, completionPortThreads);
      }
   }
}
