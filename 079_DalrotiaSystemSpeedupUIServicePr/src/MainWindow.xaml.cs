/*
 * Shows the Windows services known to the profile manager, refreshes their state on a timer, and
 * lets the user inspect, activate, deactivate, export, restore and compare service profiles.
 * Window_Loaded first shows the current profile, then fills Services1 and starts the timer, so
 * profiles and serviceStateUpdate must be assigned before the window loads. Activate, deactivate
 * and restore each open a fresh Progress window, run the work through TaskFactory.Start, and
 * receive reports in p_ActivationProgress. That handler marshals each report to the UI thread and
 * unsubscribes itself at 100 percent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using Microsoft.Win32;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.ServiceProcess;



namespace Dalrotia.SystemSpeedup.UI.ServiceProfiler 
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the Progress window from the latest ShowProgress call, and p_ActivationProgress
        /// always writes to this one.
        /// </summary>
        private Progress progress;
       public event PropertyChangedEventHandler PropertyChanged;
        private ProfileManager profiles;
        /// <summary>
        /// This is a public field, not a property, so the timer tick raises
        /// PropertyChanged("Services1") to make bindings read it again.
        /// </summary>
        public  ObservableCollection<IWinService> Services1 = new  ObservableCollection<IWinService>();
        private System.Windows.Forms.Timer serviceStateUpdate;


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Info(LogModule.GlassSvcProfiler, "Window_Loaded");
            UpdateProfile();
            Log.Info(LogModule.GlassSvcProfiler, "load...");
            foreach (IWinService service in profiles.GetWindowsServices().Values)
                Services1.Add(service);
            Log.Info(LogModule.GlassSvcProfiler, "...load");
            // The Windows Forms timer raises Tick through the UI thread's message loop, so every
            // Update call below runs on the UI thread.
            serviceStateUpdate.Interval = 1700; // 1.7 seconds
            serviceStateUpdate.Tick += serviceStateUpdate_Tick;
            serviceStateUpdate.Start();
        }
        /// <summary>
        /// Calls Update on each listed service, then raises a single change notification for the
        /// whole collection rather than one per item.
        /// </summary>
        private void serviceStateUpdate_Tick(object sender, EventArgs e)
        {
            Log.Info(LogModule.GlassSvcProfiler, "serviceStateUpdate_Tick...");
            foreach (IWinService ws in Services1)
            {
                ws.Update();
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Services1"));
            Log.Info(LogModule.GlassSvcProfiler, "...serviceStateUpdate_Tick");

        }

        /// <summary>
        /// Rebuilds the services list from the profile in the newly selected item's Tag, and a
        /// deselection leaves the list empty.
        /// </summary>
        private void RuleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Services.Items.Clear();
            if (e.AddedItems.Count > 0)
            {
                // The cast assumes that RuleList items are ListBoxItems carrying an IProfile in
                // their Tag.
                var profile = (IProfile)((ListBoxItem)e.AddedItems[0]).Tag;
                foreach (IServiceBase service in profile.Services.Values)
                {
                    var lbi = new ListBoxItem();
                    lbi.Content = service.Name;
                    lbi.Tag = service;
                    Services.Items.Add(lbi);
                }
            }
        }

        /// <summary>
        /// Shows the current profile's name and permanent flag, clears both when there is no
        /// current profile, and only logs when there is no manager.
        /// </summary>
        private void UpdateProfile()
        {
            Log.Info(LogModule.GlassSvcProfiler, "UpdateProfile...");
            if (profiles == null)
            {
                Log.Error(LogModule.GlassSvcProfiler, "UpdateProfile no manager");
                return;
            }
            if (profiles.CurrentProfile == null)
            {
                Active.Text = "";
                Permanent.IsChecked = false;
                Log.Info(LogModule.GlassSvcProfiler, "UpdateProfile no profile");
                return;
            }
            Active.Text = profiles.CurrentProfile.Name;
            Permanent.IsChecked = profiles.CurrentProfile.IsPermanent;
            Log.Info(LogModule.GlassSvcProfiler, "...UpdateProfile");
        }


        private void DeactivateClick(object sender, RoutedEventArgs e)
        {
            if (profiles.CurrentProfile == null)
                return;
            ShowProgress();
            // Subscribes before the task starts so that the first progress report is not missed.
            profiles.CurrentProfile.ActivationProgress += p_ActivationProgress;
            // The lambda reads CurrentProfile when the task runs, not at click time.
            TaskFactory.Start("", () => profiles.CurrentProfile.Deactivate());
        }

        /// <summary>
        /// Places the window at Permanent's bottom-left corner: if Permanent's top-left is at
        /// screen point (400,300) and it is 20 high, the window opens at Left 400, Top 320.
        /// </summary>
        private void ShowProgress()
        {
            progress = new Progress();
            progress.WindowStartupLocation = WindowStartupLocation.Manual;
            var point = Permanent.PointToScreen(new Point(0, Permanent.ActualHeight));
            progress.Top = point.Y;
            progress.Left = point.X;
            progress.Show();
        }

        private void ActivateClick(object sender, RoutedEventArgs e)
        {
            if (RuleList.SelectedIndex < 0)
                return;
            ShowProgress();
            // An indeterminate checkbox (null) counts as not permanent.
            bool permanent = Permanent.IsChecked ?? false;
            var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;

            profile.ActivationProgress += p_ActivationProgress;
            TaskFactory.Start("", () => profile.Activate(permanent));
        }

        /// <summary>
        /// Called from the background task, and Invoke blocks it until the progress window and the
        /// active-profile fields are updated. At 100 the handler detaches so that it does not stack
        /// up on a later run of the same profile.
        /// </summary>
        private void p_ActivationProgress(IProfileBase sender, int percentage, bool start, IServiceBase service)
        {
            Log.Info(LogModule.GlassSvcProfiler, "p_ActivationProgress...");
            progress.Dispatcher.Invoke(new Action(() => { progress.Update(percentage, start, service); UpdateProfile(); }));
            if (percentage == 100)
            {
                sender.ActivationProgress -= p_ActivationProgress;
            }
            Log.Info(LogModule.GlassSvcProfiler, "...p_ActivationProgress");
        }

        private void Services_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dependencies.Items.Clear();
            if (e.AddedItems.Count > 0)
            {
                var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;
                IWinService service;
                // Looks up the service by its displayed name, and a name the manager does not know
                // leaves the dependency list empty.
                if (profiles.GetWindowsServices().TryGetValue((string)((ListBoxItem)e.AddedItems[0]).Content, out service))
                {
                    foreach (IWinService dependency in service.Dependencies.Values)
                    {
                        Dependencies.Items.Add(dependency.Name);
                    }
                }
            }
        }

        private void Export1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sd = new System.Windows.Forms.SaveFileDialog();
            // On a machine named PC01 the suggested name is "services.PC01.csv".
            sd.FileName = "services." + Environment.MachineName + ".csv";
            sd.Filter = "Exported services (*.csv)|*.csv";
            if (sd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProfileManager.ExportServicesToFile(Services1, sd.FileName);
            }
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            ShowProgress();
            var rf = new RestoreFile(profiles);
            // Restore reports through the same handler, so its progress window closes and the
            // handler detaches at 100 percent as well.
            rf.ActivationProgress += p_ActivationProgress;
            TaskFactory.Start("", () => rf.RestoreFullBackup());
        }

        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog sd = new System.Windows.Forms.OpenFileDialog();
            sd.Filter = "Exported services (*.csv)|*.csv|Restore profiles (*.srp)|*.srp";
            if (sd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The file chosen can be either an exported .csv or a .srp restore profile, and
                // Compare receives its path as the label.
                var services = ProfileManager.LoadServicesFromExportFile(sd.FileName);
                var compare = new Compare(services, profiles, Permanent.IsChecked ?? false, sd.FileName);
                compare.Show();
            }
        }

        private void CompareToProfile_Click(object sender, RoutedEventArgs e)
        {
            if (RuleList.SelectedIndex < 0)
                return;
            var profile = (IProfile)((ListBoxItem)RuleList.SelectedItem).Tag;
            // Names are compared ignoring case, so "Spooler" and "spooler" in one profile would
            // make Add throw.
            var services = new Dictionary<string, IServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            foreach (IServiceBase service in profile.Services.Values)
            {
                services.Add(service.Name, service);
            }

            var compare = new Compare(services, profiles, Permanent.IsChecked ?? false, profile.Name);
            compare.Show();
        }
    }
}
