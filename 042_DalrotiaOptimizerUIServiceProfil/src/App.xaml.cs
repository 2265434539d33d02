/*
 * Runs a WPF application whose constructor does all the work and then shuts down with an exit
 * code. ParseCommandLine fills the private flags first. A ProfileManager is then built and a full
 * backup taken. The constructor then tests the modes in a fixed order (export, UI, restore,
 * deactivate, apply profile) and runs only the first one set. Restore, deactivate and profile
 * activation can be shown behind a modal Progress window, with p_ActivationProgress queuing each
 * percentage onto that window's dispatcher.
 */
extern alias speedup;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using speedup::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices; // the Optimizer's ProfileManager is not in the first commit: its SystemSpeedup twin (117) is used
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using System.ServiceProcess;

namespace Dalrotia.Optimizer.UI.ServiceProfiler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private bool showUI;
        /// <summary>
        /// Empty rather than null so the Length test in the constructor can select the
        /// apply-profile mode without a null check; set from /profile=.
        /// </summary>
        private string profile = "";
        private bool showProgress;
        private bool permanent;
        private bool deactivate;
        /// <summary>
        /// Created in the constructor only when showProgress is set and neither the export nor the
        /// UI mode returned first.
        /// </summary>
        private Progress progress;

        private bool exportCurrentServiceList;
        /// <summary>
        /// Window position from /top= and /left=; 0 means unset, whether the argument was absent or
        /// unparsable.
        /// </summary>
        private int top;
        private int left;
        private bool restoreOrgState;

        public App()
        {
            // Subscribed before the try so exceptions that escape it, including those thrown on
            // threads started for the progress window, are still logged and reported.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            try
            {
                Console.WriteLine("started");
                Log.Init("Optimizer", "Optimizer", true);
                // Must run before any mode test, since every flag below is read from fields it
                // sets.
                ParseCommandLine();
                ProfileManager profiles = new ProfileManager(new ServiceConfigurator());
                // Runs on every invocation before a mode is chosen, so even an export or an
                // invalid command line reaches it.
                RestoreFile.FullBackup(profiles);
                // Modes are exclusive and tested in this order: with /ui /deactivate only the
                // window opens, because the UI branch returns first.
                if (exportCurrentServiceList == true)
                {
                    ProfileManager.ExportServicesToFile(profiles.GetWindowsServices().Values,
                        "services." + Environment.MachineName + ".csv");
                    // Exit code 3 is used by every completed mode here and also for an unknown
                    // profile name.
                    Application.Current.Shutdown(3);
                    return;
                }

                if (showUI == true)
                {
                    Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "showUI");
                    MainWindow MainWin = new MainWindow();
                    MainWin.ShowDialog();
                    Console.WriteLine("success");
                    Application.Current.Shutdown(3);
                    return;
                }

                if (showProgress == true)
                {
                    Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "showProgress");
                    progress = new Progress();
                    // Both coordinates must be nonzero: /top=0 /left=200, or a missing /left,
                    // keeps the default startup location.
                    if (top != 0 && left != 0)
                    {
                        progress.WindowStartupLocation = WindowStartupLocation.Manual;
                        progress.Top = top;
                        progress.Left = left;
                    }
                }

                if (restoreOrgState == true)
                {
                    RestoreFile rf = new RestoreFile(profiles);
                    if (showProgress == true)
                    {
                        // Unlike deactivation, the progress handler is attached only in this
                        // branch, so a restore without /progressUI prints no percentages; restore
                        // also prints no success line.
                        rf.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
                        // The work is handed to the window as a thread before the modal
                        // ShowDialog, which blocks until the window closes, so the shutdown below
                        // waits for it.
                        progress.ThreadToStart = new Thread(new ThreadStart(() =>
                        {
                            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Restore thread started");
                            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "restore");
                            rf.RestoreFullBackup();
                        }));
                        Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Starting progress dialog");
                        progress.ShowDialog();
                    }
                    else
                    {
                        Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "restore");
                        rf.RestoreFullBackup();
                    }
                    Application.Current.Shutdown(3);
                    return;
                }

                if (deactivate == true)
                {
                    Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "deactivate");

                    // Attached whether or not a window is shown, so the percentages are always
                    // echoed to the console.
                    profiles.CurrentProfile.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
                    if (showProgress == true)
                    {
                        progress.ThreadToStart = new Thread(new ThreadStart(() =>
                            {
                                Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Deactivation thread started");
                                profiles.CurrentProfile.Deactivate();
                            }));
                        Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Starting progress dialog");
                        progress.ShowDialog();
                    }
                    else
                    {
                        profiles.CurrentProfile.Deactivate();
                    }
                    Console.WriteLine("success");
                    Application.Current.Shutdown(3);
                    return;
                }

                if (profile.Length > 0)
                {
                    Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "apply profile");
                    try
                    {
                        // Profiles are loaded with the current UI culture name; the indexer throws
                        // KeyNotFoundException for a name not among them, for example a misspelled
                        // /profile=, which exits through the catch below.
                        IDictionary<String, IProfile> pro = profiles.LoadProfiles(new RegistryServiceSettings(), System.Globalization.CultureInfo.CurrentUICulture.Name);
                        IProfile p = pro[profile];
                        p.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
                        if (showProgress == true)
                        {
                            progress.ThreadToStart = new Thread(new ThreadStart(() =>
                            {
                                Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Activation thread started");
                                // Exceptions thrown here occur on the worker thread and do not
                                // reach the catches below; they go to
                                // CurrentDomain_UnhandledException instead.
                                p.Activate(permanent);
                            }));
                            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "Starting progress dialog");
                            progress.ShowDialog();
                        }
                        else
                        {
                            p.Activate(permanent);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        Console.WriteLine("profile not found");
                        Application.Current.Shutdown(3);
                        return;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Failed: " + e.Message);
                        Application.Current.Shutdown(1064);
                        return;
                    }

                    Console.WriteLine("success");
                    Application.Current.Shutdown(3);
                    return;
                }
                // Reached when no mode flag and no nonempty /profile= was given, including
                // /progressUI on its own.
                Console.WriteLine("invalid parameter");
                Application.Current.Shutdown(87);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.LOGMOD_UI, e.Message);
                GlobalFunctions.CreateErrorReport(e);
                Application.Current.Shutdown(310);
            }
        }

        private void ParseCommandLine()
        {
            List<String> paramList = new List<string>();
            // The list also holds the program path as its first element; it matches no flag and no
            // prefix test below.
            paramList.AddRange(Environment.GetCommandLineArgs());
            // Flags must match a whole argument, ignoring case: /UI counts, /ui=1 does not.
            showUI = paramList.Contains("/ui", StringComparer.OrdinalIgnoreCase);
            showProgress = paramList.Contains("/progressUI", StringComparer.OrdinalIgnoreCase);
            permanent = paramList.Contains("/permanent", StringComparer.OrdinalIgnoreCase);
            deactivate = paramList.Contains("/deactivate", StringComparer.OrdinalIgnoreCase);
            exportCurrentServiceList = paramList.Contains("/exportCurrentServiceList", StringComparer.OrdinalIgnoreCase);
            restoreOrgState = paramList.Contains("/restore", StringComparer.OrdinalIgnoreCase);

            // Later arguments overwrite earlier ones, so /profile=a /profile=b selects b.
            foreach (string s in paramList)
            {
                if (s.StartsWith("/profile=", StringComparison.OrdinalIgnoreCase))
                {
                    profile = s.Substring("/profile=".Length);
                }
                if (s.StartsWith("/top=", StringComparison.OrdinalIgnoreCase))
                {
                    String topt = s.Substring("/top=".Length);
                    // A failed parse sets the field to 0, which the constructor treats as no
                    // position.
                    Int32.TryParse(topt, out top);
                }
                if (s.StartsWith("/left=", StringComparison.OrdinalIgnoreCase))
                {
                    String leftt = s.Substring("/left=".Length);
                    Int32.TryParse(leftt, out left);
                }
                if (s.StartsWith("/language=", StringComparison.OrdinalIgnoreCase))
                {
                    // Stored in a static field of Progress, and set before the constructor creates
                    // any Progress window.
                    Progress.languageID = s.Substring("/language=".Length);
                }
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

            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "params: ");
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "showUI: " + showUI);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "showProgress: " + showProgress);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "permanent: " + permanent);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "deactivate: " + deactivate);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "exportCurrentServiceList: " + exportCurrentServiceList);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "profile: " + profile);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "top: " + top);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "left: " + left);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "language: " + Progress.languageID);
            Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "restoreOrgState: " + restoreOrgState);
        }

        /// <summary>
        /// Raised by the profile or restore object while it works, possibly on the worker thread.
        /// The console echo happens on that thread, while the window update is queued to the
        /// window's dispatcher because WPF controls may only be used from their own thread.
        /// </summary>
        void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Console.WriteLine(percentage.ToString());
            if (showProgress == true)
            {
                progress.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Console.WriteLine("update progress " + percentage);
                        Log.Info(LogModule.LOGMOD_SERVICEPROFILER, "update progress " + percentage);
                        // BeginInvoke does not wait, so the worker carries on and the queued
                        // updates are applied in order afterwards.
                        progress.Update(percentage, start, service);
                    }));
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; any other object is wrapped using its
            // ToString text so the log and the error report still get a message.
            Exception ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                ex = new Exception(e.ExceptionObject.ToString());
            }
            Log.Fatal(LogModule.LOGMOD_ALL, ex.Message);
            GlobalFunctions.CreateErrorReport(ex);
        }
    }
}
