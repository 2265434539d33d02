/*
 * Entry point for the tray process. It hooks unhandled-exception reporting and starts logging,
 * then honours the /Close and /CloseAll switches. If the process runs as the local system account,
 * it relaunches itself in the active user session and exits. Otherwise it allows one instance,
 * keyed by this namespace, and runs a TrayIconContext inside a Unity container until the message
 * loop ends. Failures on that path are logged and turned into an error report.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Windows.Forms;
using SingleInstance = Dalrotia.SystemSpeedup.Core.Common.Library.SingleInstance;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
   static class Program
   {
      /// <summary>
      /// If this code runs under local system account, restart it under active 
      /// user account.
      /// </summary>
      private static bool ImpersonateToCurrentUser()
      {
         bool isSystem = false;
         // The identity is disposed right after IsSystem is read, so only the flag outlives the
         // block.
         using (WindowsIdentity id = WindowsIdentity.GetCurrent())
         {
            isSystem = id.IsSystem;
         }

         if (isSystem)
         {
            Log.Warning(LogModule.SpeedupTray, "Started under local system account, restarting in active user session");
            // The first command-line element is the program path, and the rest are joined with
            // single spaces; for example, ["tray.exe", "/a", "/b"] gives appParams "/a /b".
            string appName = Environment.GetCommandLineArgs().First();
            string appParams = string.Join(" ", Environment.GetCommandLineArgs().Skip(1));
            // A nonzero result is treated as an error code and is only logged.
            int lastError = ProcessLauncher.StartInActiveSession(appName, appParams);
            if (lastError != 0)
            {
               Log.Error(LogModule.SpeedupTray, "Unable to restart in active user session");
            }

            // Returns false whether or not the relaunch worked, so the system-account process
            // never goes on to show the tray itself.
            return false;
         }
         else
         {
            return true;
         }
      }

      /// <summary>
      /// If /Close or /CloseAll switch was found, close currently running sessions and exit.
      /// </summary>
      private static bool CloseAllRunningInstances()
      {
         string[] parameters = Environment.GetCommandLineArgs();
         // Index 0 is the program path, so only a later argument can match; the first matching
         // switch wins and the rest are ignored.
         foreach (string s in parameters)
         {
            if (s.Equals("/Close", StringComparison.CurrentCultureIgnoreCase))
            {
               // close all sessions in current Terminal session
               Log.Verbose(LogModule.SpeedupTray, "Found /Close command line parameter, closing tray icon in current session");
               InstancesCloser.EndSession();
               return true;
            }
            else if (s.Equals("/CloseAll", StringComparison.InvariantCultureIgnoreCase))
            {
               // close all sessions in all Terminal sessions
               Log.Verbose(LogModule.SpeedupTray, "Found /CloseAll command line parameter, closing tray icons in all sessions");
               InstancesCloser.EndAllSessions();
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Windows Forms needs a single-threaded apartment on the UI thread.
      /// </summary>
      [STAThread]
      static void Main()
      {
         // Subscribed before anything else so that failures outside the try block below are still
         // logged and reported.
         AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

         try
         {
            // init logging
            Log.Init("");

            // The close switches are checked before the identity test, so a /Close run under the
            // system account closes sessions instead of relaunching.
            if (CloseAllRunningInstances())
            {
               return;
            }

            // due to autorun key (running under loslocal), restart application
            // as active user
            if (!ImpersonateToCurrentUser())
            {
               return;
            }

            // only one session per user can run
            using (var instance = new Dalrotia.SystemSpeedup.Core.Common.Library.SingleInstance(typeof (Program).Namespace, false))
            {
               // A later instance falls through, and the using block releases its handle before
               // the process exits.
               if (instance.IsFirst)
               {
                  using (var unity = UnityHelper.Initialize())
                  {
                     Log.Verbose(LogModule.SpeedupTray, "Adjusting UI properties");
                     Application.EnableVisualStyles();
                     // Both calls must come before any form or control is created.
                     Application.SetCompatibleTextRenderingDefault(false);

                     Log.Verbose(LogModule.SpeedupTray, "Creating context and running application");
                     TrayIconContext context = new TrayIconContext(unity);
                     // Initialize must follow the constructor and come before Run, because it
                     // connects to the service and starts the watchers the context depends on.
                     context.Initialize();

                     // Blocks until ExitThread or ExitThreadCore ends the loop; the Unity
                     // container is disposed afterwards.
                     Application.Run(context);
                     Log.Verbose(LogModule.SpeedupTray, "Closing application");
                  }
               }
            }
         }
         catch (Exception e)
         {
            Log.Error(LogModule.SpeedupTray, "Unknown runtime error: " + e.Message);
            GlobalFunctions.CreateErrorReport(e);
         }
      }

      private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         // ExceptionObject need not derive from Exception, so a null here means some other object
         // was thrown.
         Exception error = e.ExceptionObject as Exception;

         if (error == null)
         {
            // if exception is not an instance of Exception, then create own exception and write e.ExceptionObject.ToString() as message
            error = new Exception(e.ExceptionObject.ToString());
         }

         Log.Error(LogModule.SpeedupTray, "Unhandled exception: " + error.Message);
         GlobalFunctions.CreateErrorReport(error);
      }
   }

}
