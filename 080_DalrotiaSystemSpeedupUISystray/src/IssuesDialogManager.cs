/*
 * Watches for two session files and, when one appears, reads an issue count and a byte size from
 * it and shows the issues popup. OnIssuesFound writes the shared fields _isResultPopup,
 * _issuesCount and _issuesSize, calls ShowDialog, and then deletes the file. CreateDialog reads
 * those fields into the view model, formats the size as text, and attaches a Closed handler. The
 * handler opens the application at a page chosen by the popup kind and the buttons pressed. After
 * a two-second pause it calls ReleaseDialog. Initialize creates the watchers, so it must run
 * before Uninitialize.
 */
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using System;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Linq;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class IssuesDialogManager : DialogManager
    {
        /// <summary>
        /// True when the last file handled was issues.fixed.inf. The Closed handler uses it to
        /// choose between the result branch and the found-issues branch.
        /// </summary>
        private bool _isResultPopup = false;
        private long _issuesCount = 0;
        private long _issuesSize = 0;

        /// <summary>
        /// Both watchers send their events to OnIssuesFound, which tells the two files apart by the
        /// file name.
        /// </summary>
        SessionFileWatcher _issuesWatcher;
        SessionFileWatcher _fixedIssuesWatcher;

        public IssuesDialogManager(IUnityContainer container) : base(container)
        {
            Type = PopupDialogType.SystemIssues;
            SettingSectionName = SettingsSections.SystemCare;
            SettingName = SystemCareKeys.ShowCleanupResults;
            SettingDefault = Defaults.ShowCleanupResults;
        }

        #region DialogManager implementation

        public override void Initialize()
        {
            _issuesWatcher = new SessionFileWatcher("issues.inf", OnIssuesFound);
            _fixedIssuesWatcher = new SessionFileWatcher("issues.fixed.inf", OnIssuesFound);
        }

        public override void Uninitialize()
        {
            // The watchers are created only in Initialize, so this call depends on Initialize
            // having run first.
            _issuesWatcher.Stop();
            _fixedIssuesWatcher.Stop();
        }

        public override PopupDialog CreateDialog()
        {
            try
            {
                // ContainerControlledLifetimeManager keeps one instance per container under this
                // name. So the view model resolved here and again below is the same object that
                // the Closed handler inspects.
                _container.RegisterType<object, IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name, new ContainerControlledLifetimeManager());
                // InjectionConstructor passes the popup type to the PopupDialog constructor. The
                // dialog is registered as a singleton keyed by that type's name.
                _container.RegisterType<IShow, PopupDialog>(Type.ToString(), new ContainerControlledLifetimeManager(), new InjectionConstructor(Type));

                PopupDialog dialog = _container.Resolve<PopupDialog>(Type.ToString());
                
                var vmIssues =  _container.Resolve<IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name);
                // (The popup view model (140) keeps "do not show again" itself: no InitDontShow.)
                // The flag is copied when the dialog is built; the Closed handler reads the field
                // again, which a later file may have changed by then.
                vmIssues.IsResultPopup = _isResultPopup;

                dialog.Container = _container;
                dialog.Closed += (sender, args) =>
                {
                    // A result popup offers only one link, to the Cleanup page. A found-issues
                    // popup can open PcMaintenance from the action button, or Settings from the
                    // settings link.
                    if (_isResultPopup)
                    {
                        if (vmIssues.ActionButtonIsPressed) 
                            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.Cleanup));
                    }
                    else
                    {
                        if (vmIssues.ActionButtonIsPressed) 
                        { 
                            // The SmartMaintenance task is removed on a background task, so
                            // closing the popup does not wait for the service.
                            DisableMaintenanceTask();
                            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.PcMaintenance));                        
                        }
                    
                        if (vmIssues.GoToSettingIsClicked) 
                        {
                            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.Settings));
                        }
                    }
                    // special case! Start timer to release delayed popup after current shows popup is closed
                    TaskFactory.Start("DelayNextIssuesPopup", () => 
                    {
                        System.Threading.Thread.Sleep(2000);
                        ReleaseDialog(); 
                    });
                };

                // This resolves the same singleton as vmIssues, so the count and size land on the
                // view model shown by this dialog.
                IssuesWindowViewModel vm = _container.Resolve<IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name);
                vm.IssuesCount = _issuesCount;
                vm.IssuesSize = (string)new FileSizeConverter().Convert(_issuesSize, null, null, System.Globalization.CultureInfo.InvariantCulture);
                return dialog;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Can't create IssuesWindow, " + ex.Message);
                // A null dialog is the failure result whenever registration, resolution or setup
                // throws.
                return null;
            }
        }
#endregion
        private void DisableMaintenanceTask()
        {
            // The background task takes its name from this method through reflection.
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                var communication = _container.Resolve<ServiceCommunicator>();
                // StopBeforeRemove asks the service to stop the task, if it is running, before
                // removing it.
                communication.RemoveScheduledTask(new ScheduledTaskRemoveArgs { Name = ScheduledTaskId.SmartMaintenance.ToString(),  StopBeforeRemove = true });
            });
        }

        private void OnIssuesFound(object sender, FileSystemEventArgs e)
        {
            string path = e.FullPath;
            // The event may arrive after the file is gone, and in that case nothing is done.
            if (!File.Exists(path)) return;

            // The flag is set before parsing, so it changes even when the file contents turn out
            // to be invalid.
            _isResultPopup = path.EndsWith("issues.fixed.inf");

            try
            {
                string[] issues = File.ReadAllLines(path);
                // The file must hold exactly two lines. For example, "12" and "5242880" give a
                // count of 12 and a size of 5242880 bytes. Any non-numeric line makes
                // Convert.ToInt64 throw, which is logged below.
                if (issues.Count() != 2) throw new Exception("incorrect number of parameters");

                _issuesCount = Convert.ToInt64(issues[0]);
                _issuesSize = Convert.ToInt64(issues[1]);
                
                ShowDialog(true, false);

            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Can't get issues parameters, " + ex.Message);
            }

            // The file is deleted whether parsing succeeded or failed.
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Can't delete issues file: " + ex.Message);
            }
        }
    }
}
