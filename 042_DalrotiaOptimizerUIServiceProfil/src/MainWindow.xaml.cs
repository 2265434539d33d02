/*
 * Lists service profiles, loaded from registry settings for the current UI culture, and shows each
 * profile's services and the dependencies of the service picked among them. It also keeps a live
 * list of all Windows services and refreshes each entry every 1.7 seconds. Activating,
 * deactivating and restoring the full backup run as background tasks. Each reports through
 * p_ActivationProgress, which marshals the update onto the Progress window's dispatcher and
 * refreshes the active-profile fields. Every handler works through the single ProfileManager held
 * in the profiles field.
 */
extern alias speedup;
using speedup::Dalrotia.SystemSpeedup.Core.Host.Library.WinServices; // the Optimizer's ProfileManager is not in the first commit: its SystemSpeedup twin (117) is used
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Forms = System.Windows.Forms;

namespace Dalrotia.Optimizer.UI.ServiceProfiler
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every handler: CurrentProfile, the service map and the restore source all come
        /// from this one instance.
        /// </summary>
        ProfileManager profiles = new ProfileManager(new ServiceConfigurator());
        /// <summary>
        /// Filled once in Window_Loaded; the timer then updates each entry in place rather than
        /// replacing the collection.
        /// </summary>
        public ObservableCollection<IWinService> Services1 = new ObservableCollection<IWinService>();
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that started it, here the UI thread, so
        /// the tick handler can touch Services1 without dispatching.
        /// </summary>
        Forms.Timer serviceStateUpdate = new Forms.Timer();
        /// <summary>
        /// Holds the window made by the latest ShowProgress call, so progress callbacks always
        /// write to the most recent operation's window.
        /// </summary>
        Progress progress;
        public MainWindow()
        {
            InitializeComponent();

            RuleList.Items.Clear();
            // Each profile becomes a list item whose Tag holds the profile object; later handlers
            // cast that Tag back to IProfile.
            foreach (var p in profiles.LoadProfiles(new RegistryServiceSettings(), CultureInfo.CurrentUICulture.Name).Values)
            {
                var item = new ListBoxItem();
                item.Content = p.Name;
                item.Tag = p;
                RuleList.Items.Add(item);
            }

            // Both views share one collection, so a refresh reaches both.
            Services_1.DataContext = Services1;
            ServicesTree.DataContext = Services1;
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Info(LogModule.WinServices, "Window_Loaded", false);

            // Runs before the services load, so Active and Permanent show the current profile as
            // soon as the window opens.
            UpdateProfile();

            Log.Info(LogModule.WinServices, "load...", false);
            foreach (var s in profiles.GetWindowsServices().Values)
            {
                Services1.Add(s);
            }
            Log.Info(LogModule.WinServices, "...load", false);
            // Interval in milliseconds: 1700 gives a refresh about every 1.7 seconds.
            serviceStateUpdate.Interval = 1700;
            serviceStateUpdate.Tick += new EventHandler(serviceStateUpdate_Tick);
            serviceStateUpdate.Start();

        }

        void serviceStateUpdate_Tick(object sender, EventArgs e)
        {
            Log.Info(LogModule.WinServices, "serviceStateUpdate_Tick...", false);
            foreach (var s in Services1)
            {
                s.Update();
            }
            // Names Services1 so bindings reread it after the in-place updates.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Services1"));
            }
            Log.Info(LogModule.WinServices, "...serviceStateUpdate_Tick", false);
        }

        private void RuleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first, so a deselection leaves the list empty.
            Services.Items.Clear();

            if (e.AddedItems.Count > 0)
            {
                var profile = (IProfile)((ListBoxItem)e.AddedItems[0]).Tag;
                foreach (var s in profile.Services.Values)
                {
                    var item = new ListBoxItem();
                    item.Content = s.Name;
                    item.Tag = s;
                    Services.Items.Add(item);
                }
            }
        }
        private void UpdateProfile()
        {
            Log.Info(LogModule.WinServices, "UpdateProfile...", false);
            if (profiles == null)
            {
                Log.Error(LogModule.WinServices, "UpdateProfile no manager");
                return;
            }
            // With no active profile, the fields are cleared instead of keeping a stale name.
            if (profiles.CurrentProfile == null)
            {
                Active.Text = "";
                Permanent.IsChecked = false;
                Log.Info(LogModule.WinServices, "UpdateProfile no profile", false);
                return;
            }
            Active.Text = profiles.CurrentProfile.Name;
            Permanent.IsChecked = profiles.CurrentProfile.IsPermanent;
            Log.Info(LogModule.WinServices, "...UpdateProfile", false);
        }
        private void DeactivateClick(object sender, RoutedEventArgs e)
        {
            if (profiles.CurrentProfile == null)
                return;

            ShowProgress();
            // Subscribes before the task starts, so no early progress event is lost.
            profiles.CurrentProfile.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
            Core.Common.Library.TaskFactory.Start(string.Empty, () => { profiles.CurrentProfile.Deactivate(); });
        }
        private void ShowProgress()
        {
            progress = new Progress();
            progress.WindowStartupLocation = WindowStartupLocation.Manual;
            // Converts the bottom-left corner of the Permanent checkbox to screen coordinates, so
            // the progress window opens just below it.
            var location = Permanent.PointToScreen(new Point(0, Permanent.ActualHeight));
            progress.Top = location.Y;
            progress.Left = location.X;
            progress.Show();
        }
        private void ActivateClick(object sender, RoutedEventArgs e)
        {
            if (RuleList.SelectedIndex < 0)
                return;

            ShowProgress();

            // An indeterminate checkbox (null) counts as false. The value is read here on the UI
            // thread because the background lambda only captures it.
            var permanent = Permanent.IsChecked ?? false;
            var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;
            profile.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
            Core.Common.Library.TaskFactory.Start(string.Empty, () => { profile.Activate(permanent); });
        }
        /// <summary>
        /// Called on the worker thread that runs activation, deactivation or restore.
        /// </summary>
        private void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Log.Info(LogModule.WinServices, "p_ActivationProgress...", false);
            // Invoke is synchronous, so the worker waits until the window and the profile fields
            // have been updated.
            progress.Dispatcher.Invoke(new Action(() => { progress.Update(percentage, start, service); UpdateProfile(); }));
            // At 100 percent the handler unsubscribes, since every click adds a new subscription.
            // Without this, a second activation of the same profile would run the handler twice
            // per step.
            if (percentage == 100)
            {
                sender.ActivationProgress -= new ActivationProgressHandler(p_ActivationProgress);
            }
            Log.Info(LogModule.WinServices, "...p_ActivationProgress", false);
        }
        private void Services_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dependencies.Items.Clear();
            if (e.AddedItems.Count > 0)
            {
                var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;
                IWinService service;
                // Looks up the displayed service name in the full Windows service map. If the name
                // is not found, the dependency list stays empty.
                if (profiles.GetWindowsServices().TryGetValue((string)((ListBoxItem)e.AddedItems[0]).Content, out service))
                {
                    foreach (var s in service.Dependencies.Values)
                    {
                        Dependencies.Items.Add(s.Name);
                    }
                }
            }
        }

        private void Export1_Click(object sender, RoutedEventArgs e)
        {
            var diag = new Forms.SaveFileDialog();
            // For a machine named PC1 this suggests "services.PC1.csv".
            diag.FileName = "services." + Environment.MachineName + ".csv";
            diag.Filter = "Exported services (*.csv)|*.csv";
            if (diag.ShowDialog() == Forms.DialogResult.OK)
            {
                ProfileManager.ExportServicesToFile(Services1, diag.FileName);
            }
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            ShowProgress();
            // Restores through the shared manager. Its progress is routed through the same handler
            // as profile activation.
            var rf = new RestoreFile(this.profiles);
            rf.ActivationProgress += new ActivationProgressHandler(p_ActivationProgress);
            Core.Common.Library.TaskFactory.Start(string.Empty, () => { rf.RestoreFullBackup(); });
        }

        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            var diag = new Forms.OpenFileDialog();
            // Both .csv exports and .srp profiles go through the same loader below.
            diag.Filter = "Exported services (*.csv)|*.csv|Restore profiles (*.srp)|*.srp";
            if (diag.ShowDialog() == Forms.DialogResult.OK)
            {
                var services = ProfileManager.LoadServicesFromExportFile(diag.FileName);
                var compare = new Compare(services, this.profiles, Permanent.IsChecked ?? false, diag.FileName);
                compare.Show();
            }
        }

        private void CompareToProfile_Click(object sender, RoutedEventArgs e)
        {
            if (RuleList.SelectedIndex < 0)
                return;

            var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;

            // The dictionary ignores case, so Add throws if two of the profile's services have
            // names that differ only in case.
            var services = new Dictionary<string, IServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var s in profile.Services.Values)
            {
               services.Add(s.Name, s);
            }

            // Takes the profile name in the place where Compare_Click passes the chosen file name.
            var compare = new Compare(services, this.profiles, Permanent.IsChecked ?? false, profile.Name);
            compare.Show();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
