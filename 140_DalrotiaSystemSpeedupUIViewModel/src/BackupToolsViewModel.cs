/*
 * Builds the four backup and restore tool entries shown on the backup tools page, each pairing
 * localized text, a glyph and a command. Every command forwards a command-line switch and an event
 * section name to ExecuteExternalTool on the object registered in the container as
 * "ToolsViewModel". That object applies the license check and starts the tools executable.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class BackupToolsViewModel : ViewModel
    {
        /// <summary>
        /// Key for the base class indexer slot that holds the tool entries.
        /// </summary>
        private enum _collections
        {
            ToolsPageInfos
        }

        /// <summary>
        /// Unity property injection fills this from the registration named "BackupFileFolder". It
        /// is typed dynamic, so its members are bound at run time.
        /// </summary>
        [Dependency("BackupFileFolder")]
        public dynamic BackupPage { get; set; }

        [Dependency("RestoreChanges")]
        public dynamic RestoreChangesPage { get; set; }

        #region Binding properties

        public dynamic Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #endregion

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The entries are built once here, and their commands reach the container only when
            // they run.
            CreateToolsPageInfos();
        }

        #region External tool launchers

        void ExecuteExternalTool(string cmdParameter, string mixpanelSection, bool checkFeature = true)
        {
            // The view model is looked up by name and called through dynamic, so the (string,
            // string, bool) signature is matched at run time. A null result turns the call into a
            // no-op.
            dynamic toolsViewModel = Container.Resolve<object>("ToolsViewModel");
            if (toolsViewModel != null)
            {
                toolsViewModel.ExecuteExternalTool(cmdParameter, mixpanelSection, checkFeature);
            }
        }

        #endregion

        #region Create ToolsPage items

        void CreateToolsPageInfos()
        {
            // Only the restore changes entry passes false for checkFeature. It runs
            // -RestoreChanges with section "tools restore changes" even when tools access is not
            // licensed, while the other three entries show the upgrade prompt instead.
            this[_collections.ToolsPageInfos] = new ObservableCollection<ToolsPageInfo>
                {
                    new ToolsPageInfo 
                    { 
                        Name = Localization.BackupOrRestoreRegistry, 
                        Description = Localization.BackupOrRestoreRegistryText,
                        Image = "\uE036",
                        Command = GetCommand( "BackupOrRestoreRegistry", () => ExecuteExternalTool("-BackupRestoreRegistry", "tools backup restore registry")),
                    },
                    new ToolsPageInfo 
                    { 
					    Name = Localization.MBRBackupOrRestore, 
                        Description = Localization.MBRBackupOrRestoreText,
                        Image = "\uE036",
                        Command = GetCommand( "MBRBackupOrRestore", () => ExecuteExternalTool("-MBRBackup", "tools backup restore MBR")),
                    },
                    new ToolsPageInfo 
                    { 
                        Name = Localization.FileOrFolderBackup, 
                        Description = Localization.FileOrFolderBackupText,
                        Image = "\uE036",
                        Command = GetCommand( "FileOrFolderBackup", () => ExecuteExternalTool("-WinBackup", "tools backup files or folders")),
                    },
                   new ToolsPageInfo 
                    { 
                        Name = Localization.RestoreChanges,
                        Description = Localization.RestoreChangesText,
                        Image = "\uE036",
                        Command = GetCommand( "RestoreChanges", () => ExecuteExternalTool("-RestoreChanges", "tools restore changes", false)),
                    },    
                };
        }

        #endregion
    }
}
