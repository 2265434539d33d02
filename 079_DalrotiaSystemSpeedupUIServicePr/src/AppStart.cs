// The starts the first commit lacks: App's constructor (runs the command-line mode: export, /ui,
// /restore, /deactivate, /profile=; the Optimizer's 042 has the same) and MainWindow's constructor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;

namespace Dalrotia.SystemSpeedup.UI.ServiceProfiler
{
    public partial class App
    {
        public App()
        {
            // Subscribed before anything else, so an exception that escapes the try below or
            // arises on another thread still reaches the handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                Log.Init("");
                ParseCommandLine();
                // One ProfileManager serves every mode, and FullBackup runs with it before any
                // mode is chosen, so the export and UI modes also take a backup first.
                var profiles = new ProfileManager(new ServiceConfigurator());
                RestoreFile.FullBackup(profiles);
                if (exportCurrentServiceList)
                {
                    // The CSV name embeds the machine name, for example services.PC1.csv, and the
                    // path is relative to the current directory.
                    ProfileManager.ExportServicesToFile(profiles.GetWindowsServices().Values, "services." + Environment.MachineName + ".csv");
                }
                else if (showUI)
                {
                    // StartupUri (App.xaml) opens the main window.
                    return;
                }
                else
                {
                    if (showProgress)
                    {
                        progress = new Progress();
                        // The window is placed manually only when both coordinates are non-zero;
                        // if either one is zero, it keeps its default startup location.
                        if (top != 0 && left != 0)
                        {
                            progress.WindowStartupLocation = WindowStartupLocation.Manual;
                            progress.Top = top;
                            progress.Left = left;
                        }
                    }

                    // The chain picks exactly one target and one action: restore takes precedence
                    // over deactivate, deactivate over a named profile, and with none of them the
                    // app prints a message and shuts down with 87 before anything runs.
                    IProfileBase target;
                    Action run;
                    if (restoreOrgState)
                    {
                        var rf = new RestoreFile(profiles);
                        target = rf;
                        run = rf.RestoreFullBackup;
                    }
                    else if (deactivate)
                    {
                        target = profiles.CurrentProfile;
                        run = profiles.CurrentProfile.Deactivate;
                    }
                    else if (!string.IsNullOrEmpty(profile))
                    {
                        IDictionary<string, IProfile> all = profiles.LoadProfiles(new RegistryServiceSettings(), CultureInfo.CurrentUICulture.Name);
                        // An unknown profile name ends here with exit code 3, and no profile is
                        // activated.
                        if (!all.TryGetValue(profile, out var p))
                        {
                            Console.WriteLine("profile not found");
                            Shutdown(3);
                            return;
                        }
                        target = p;
                        // The lambda reads the permanent field when it runs, which may be on the
                        // progress thread, not at the moment it is created.
                        run = () => p.Activate(permanent);
                    }
                    else
                    {
                        Console.WriteLine("invalid parameter");
                        Shutdown(87);
                        return;
                    }

                    // Subscribed before the action starts, so progress from its very first step
                    // reaches p_ActivationProgress.
                    target.ActivationProgress += p_ActivationProgress;
                    if (showProgress)
                    {
                        // With a progress window, the action goes to the window as ThreadToStart,
                        // and ShowDialog blocks the constructor until that window closes.
                        progress.ThreadToStart = new Thread(() => run());
                        progress.ShowDialog();
                    }
                    else
                    {
                        run();
                    }
                }
                // Reached after an export or after the chosen action has returned; the UI mode
                // left earlier without calling Shutdown.
                Console.WriteLine("success");
                Shutdown(3);
            }
            catch (Exception e)
            {
                // Any failure in setup, or in an action run on this thread, is logged and
                // reported, and ends the app with code 310.
                Log.Error(LogModule.ServiceProfiler, e.Message);
                GlobalFunctions.CreateErrorReport(e);
                Shutdown(310);
            }
        }
    }

    public partial class MainWindow
    {
        public MainWindow()
        {
            // The manager and the timer exist before InitializeComponent runs; nothing in this
            // constructor starts the timer.
            profiles = new ProfileManager(new ServiceConfigurator());
            serviceStateUpdate = new System.Windows.Forms.Timer();
            InitializeComponent();
            // Clearing first drops any items declared in markup, so the list ends up with one
            // entry per loaded profile, showing its Name and carrying the profile itself in Tag.
            RuleList.Items.Clear();
            foreach (var p in profiles.LoadProfiles(new RegistryServiceSettings(), CultureInfo.CurrentUICulture.Name).Values)
            {
                RuleList.Items.Add(new ListBoxItem { Content = p.Name, Tag = p });
            }
            // Both views bind to the same Services1 object, so they show one shared source.
            Services_1.DataContext = Services1;
            ServicesTree.DataContext = Services1;
        }
    }
}
