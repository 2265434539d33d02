/*
 * Turns the process command line into switches that steer a service-profile run, writes each
 * parsed value to the console and the ServiceProfiler log, forwards profile activation progress to
 * a Progress window, and logs unhandled exceptions. ParseCommandLine fills the instance fields
 * that p_ActivationProgress later reads, so showProgress and progress must be set before any
 * activation event arrives. Progress updates are queued onto the window's dispatcher, while the
 * exception handler is static and uses no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.UI.ServiceProfiler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private bool showUI;
        private bool showProgress;
        private bool permanent;
        private bool deactivate;
        private bool exportCurrentServiceList;
        private Progress progress;
        private int top = 00;
        private int left;
        private bool restoreOrgState = false;

        private string profile;

        #region Commandline parameters



        /// <summary>
        /// Parses commandline for valid ServiceProfiler parameters
        /// </summary>
        private void ParseCommandLine()
        {
            // GetCommandLineArgs puts the executable path first; it matches none of the switches
            // below and is ignored.
            List<string> args = new List<string>();
            args.AddRange(Environment.GetCommandLineArgs());

            // Flag switches must match a whole argument, ignoring case, so "/UI" sets showUI but
            // "/ui=1" does not.
            showUI = args.Contains("/ui", StringComparer.OrdinalIgnoreCase);
            showProgress = args.Contains("/progressUI", StringComparer.OrdinalIgnoreCase);
            permanent = args.Contains("/permanent", StringComparer.OrdinalIgnoreCase);
            deactivate = args.Contains("/deactivate", StringComparer.OrdinalIgnoreCase);
            exportCurrentServiceList = args.Contains("/exportCurrentServiceList", StringComparer.OrdinalIgnoreCase);
            restoreOrgState = args.Contains("/restore", StringComparer.OrdinalIgnoreCase);

            // Valued switches are matched by prefix, and each match overwrites the field, so when
            // a switch repeats, its last occurrence wins.
            foreach (string arg in args)
            {
                // "/profile=" with nothing after it gives an empty string, while leaving the
                // switch out keeps profile null.
                if (arg.StartsWith("/profile=", StringComparison.OrdinalIgnoreCase))
                    profile = arg.Substring("/profile=".Length);

                if (arg.StartsWith("/top=", StringComparison.OrdinalIgnoreCase))
                {
                    string topString = arg.Substring("/top=".Length);
                    // TryParse writes 0 when parsing fails, so "/top=20 /top=abc" leaves top at 0,
                    // not 20.
                    int.TryParse(topString, out top);
                }

                if (arg.StartsWith("/left=", StringComparison.OrdinalIgnoreCase))
                {
                    string leftString = arg.Substring("/left=".Length);
                    int.TryParse(leftString, out left);
                }

                if (arg.StartsWith("/language=", StringComparison.OrdinalIgnoreCase))
                    Progress.languageID = arg.Substring("/language=".Length);
            }

            Console.WriteLine("params: ");
            Console.WriteLine("showUI: " + showUI);
            Console.WriteLine("showProgress: " + showProgress);
            Console.WriteLine("permanent: " + permanent);
            Console.WriteLine("deactivate: " + deactivate);
            Console.WriteLine("exportCurrentServiceList: " + exportCurrentServiceList);
            Console.WriteLine("profile: " + profile);
            Console.WriteLine("top: " + top);
            Console.WriteLine("left: " + left);
            Console.WriteLine("language: " + Progress.languageID);
            Console.WriteLine("restoreOrgState: " + restoreOrgState);

            // Repeats the console echo in the log so the parsed switches are kept with the run's
            // other log entries.
            Log.Info(LogModule.ServiceProfiler, "params: ");
            Log.Info(LogModule.ServiceProfiler, "showUI: " + showUI);
            Log.Info(LogModule.ServiceProfiler, "showProgress: " + showProgress);
            Log.Info(LogModule.ServiceProfiler, "permanent: " + permanent);
            Log.Info(LogModule.ServiceProfiler, "deactivate: " + deactivate);
            Log.Info(LogModule.ServiceProfiler, "exportCurrentServiceList: " + exportCurrentServiceList);
            Log.Info(LogModule.ServiceProfiler, "profile: " + profile);
            Log.Info(LogModule.ServiceProfiler, "top: " + top);
            Log.Info(LogModule.ServiceProfiler, "left: " + left);
            Log.Info(LogModule.ServiceProfiler, "language: " + Progress.languageID);
            Log.Info(LogModule.ServiceProfiler, "restoreOrgState: " + restoreOrgState);
        }

        #endregion //Commandline parameters



        /// <summary>
        /// The percentage goes to the console on every event; the window is updated only when
        /// "/progressUI" was given.
        /// </summary>
        private void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Console.WriteLine(percentage.ToString());
            if (showProgress)
            {

                // BeginInvoke queues the update on the window's dispatcher thread without waiting,
                // and the lambda captures this call's percentage, start and service values.
                progress.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Console.WriteLine("update progress " + percentage);
                        Log.Info(LogModule.ServiceProfiler, "update progress " + percentage);
                        progress.Update(percentage, start, service);
                    }));
            }
        }



        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so any other object is wrapped in one that
            // carries its ToString text as the message.
            Exception exception = e.ExceptionObject as Exception;
            if (exception == null)
            {
                exception = new Exception(e.ExceptionObject.ToString());
            }

            Log.Fatal(LogModule.All, exception.Message);
            // Logs the message as fatal under LogModule.All before the error report is built from
            // the same exception.
            GlobalFunctions.CreateErrorReport(exception);
        }
    }
}
