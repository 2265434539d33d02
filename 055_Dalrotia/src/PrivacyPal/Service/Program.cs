/*
 * Entry point of the service process. Before Main, the static constructor points native DLL
 * loading at the program folder and checks the signature of the common tools assembly, exiting
 * with -1 if the check fails. With arguments, Main runs one command in its own short-lived Unity
 * container and exits with 0. Without arguments it runs AppContext, but only in the first
 * instance. Each command builds its container through InitContainer before resolving services.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.Core.Host.Acp;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Service
{
   internal static class Program
   {
        static Program()
        {
            // SecureOrder also triggers the folder scan in StartupDllSearchPath's static
            // constructor, which may end the process first.
            StartupDllSearchPath.SecureOrder();
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
            {
                Environment.Exit(-1);
            }
        }
      [STAThread]
      private static void Main(string[] args)
      {
         AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

         try
         {
            Log.Init("PrivacyPal");
            CommonFunctions.SetEnglishCulture();
            if (args.Length > 0)
            {
               Log.Verbose(LogModule.PrivacyPalNotificationModule, "started with args: " + string.Format("{0}", String.Concat(args)));

               // Only the first argument picks the command, compared exactly and case-sensitively;
               // an unknown one is just logged before the exit.
               if (args[0] == "-heartbeat")
               {
                  SendHeartbeat();
               }

               if (args[0] == "-validatelicense")
               {
                  ValidateLicense();
               }

               // Without a second argument this command is skipped and the process still exits
               // with 0.
               if (args[0] == "-setprivacylevel" && args.Length >= 2)
               {
                  SetPrivacyLevel(args[1]);
               }

               Log.Verbose(LogModule.PrivacyPalNotificationModule, "Closing application");
               // Exiting here means a command run never reaches the single-instance check below.
               Environment.Exit(0);
            }

            // The instance name is the assembly name; a later instance finds IsFirst false, and
            // Main returns without running anything.
            using (var oSingleInstance = new SingleInstance(typeof(Program).Assembly.GetName().Name, true))
            {
               if (oSingleInstance.IsFirst)
               {
                  using (var container = new UnityContainer())
                  {
                     Log.Verbose(LogModule.PrivacyPalNotificationModule, "Creating context and running application");
                     // Blocks until the context's message loop ends.
                     Application.Run(new AppContext(container));
                     Log.Verbose(LogModule.PrivacyPalNotificationModule, "Closing application");
                  }
               }
            }
         }
         catch (System.Exception e)
         {
            // Exceptions thrown by a command, for instance a bad level name, land here, so the
            // Exit(0) above is skipped.
            Log.Error(LogModule.PrivacyPalNotificationModule, "Unknown runtime error: " + e.Message);
            CommonFunctions.CreateErrorReport(e, "PrivacyPal", true);
         }
      }



      private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         // ExceptionObject need not be an Exception, so other objects are wrapped using their
         // ToString text.
         var sendException = e.ExceptionObject as System.Exception;
         if (sendException == null)
         {
            sendException = new System.Exception(e.ExceptionObject.ToString());
         }
         Log.Error(LogModule.PrivacyPalNotificationModule, "Unhandled exception: " + sendException.Message);
         CommonFunctions.CreateErrorReport(sendException, "PrivacyPal", true);
         Environment.Exit(-1);
      }

      private static void SendHeartbeat()
      {
         using (var container = new UnityContainer())
         {
            InitContainer(container);

            Log.Info(LogModule.PrivacyPalServiceModule, "Sending Heartbeat");
            container.Resolve<IMixpanelServiceHost>().Heartbeat();
         }
      }

      private static void ValidateLicense()
      {
         using (var container = new UnityContainer())
         {
            InitContainer(container);

            Log.Info(LogModule.PrivacyPalServiceModule, "Initializing ACP");
            // Unlike the service, this uses the name "privacypalvalidatelicense", no delay, and
            // false as the last argument.
            container.Resolve<IAcpService>().Init(String.Concat("privacypal", "validatelicense"), 0, false);

            Log.Info(LogModule.PrivacyPalServiceModule, "Validating license");
            container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs { OnlyUserData = false });
         }
      }

      private static void SetPrivacyLevel(string levelName)
      {
         using (var container = new UnityContainer())
         {
            Log.Info(LogModule.PrivacyPalServiceModule, "Setting privacy level " + levelName);
            InitContainer(container);

            var service = container.Resolve<IPrivacyProfileServiceHost>();
            var userName = WindowsIdentity.GetCurrent().Name;
            // Enum.Parse ignores case here and also accepts a numeric string; an unknown name
            // throws after the container is already set up.
            var level = (PrivacyLevel)Enum.Parse(typeof(PrivacyLevel), levelName, true);

            Log.Info(LogModule.PrivacyPalServiceModule, "Checking current privacy level for " + userName);
            service.Check(new PrivacyProfileCheckArgs { UserName = userName });

            /*Waiting for PrivacyPal service to be ready */
            while (service.GetStatus().Response == EResponse.BUSY_TRY_LATER)
            {
               // Polls every 250 ms for as long as the status reads BUSY_TRY_LATER.
               System.Threading.Thread.Sleep(250);
            }
            Log.Info(LogModule.PrivacyPalServiceModule, "Applying new privacy level for " + userName);
            // The requested level is sent with Synchronize, then Apply is called with Custom, and
            // the loop below waits again until the status is no longer busy.
            service.Synchronize(new PrivacyProfileSynchArgs { Level = level });

            service.Apply(new PrivacyProfileApplyArgs {Level = PrivacyLevel.Custom});
            /*Waiting for PrivacyPal service to be ready */
            while (service.GetStatus().Response == EResponse.BUSY_TRY_LATER)
            {
               System.Threading.Thread.Sleep(250);
            }
         }
      }

      private static void InitContainer(UnityContainer container)
      {
         try
         {
            Log.Verbose(LogModule.PrivacyPalServiceModule, "Initializing services");
            //exception handler
            try
            {
               // The inner catch lets the host module still be initialized when the exception
               // module fails.
               container.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName,
                                                    new ContainerControlledLifetimeManager());
               var exceptionModule = container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName);
               ((Infrastructure.Exception.Module)exceptionModule).Initialize(false);
            }
            catch (System.Exception e)
            {
               Log.Error(LogModule.PrivacyPalCommonModule, "Cannot initialize exception module: " + e.Message);
            }

            var hostModule = container.Resolve<Core.Host.Module>();
            hostModule.Initialize();
         }
         catch (System.Exception e)
         {
            // Errors are only logged, so the caller goes on to resolve services from a container
            // that may be only partly set up.
            Log.Error(LogModule.PrivacyPalHostModule, "InitializeServices error: " + e.Message);
         }
      }
   }
}
