/*
 * Lists the registry backup files found in a fixed folder under the user's local application data.
 * The user can reveal, delete or re-import the selected file. RefreshChangesList rebuilds the
 * bound list and re-evaluates the three commands, which are enabled only while an entry is
 * selected; changing the selection re-evaluates them as well. Deleting refreshes the list, and
 * importing asks for confirmation first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard.Commands.Microsoft.Windows.Controls.Standard;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools.Features
{
    public class RegistryRestoreViewModel : ViewModel
    {
        #region Collections

        private enum _collections
        {
            ChangesList,
        }

        #endregion Collections

        #region Fields

        private RegistryChangesFileInfo _selectedChanges;

        #endregion Fields

        #region Properties

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Re-queries each command's can-execute state, so the bound buttons follow the selection.
        /// </summary>
        void UpdateButtons()
        {
            DeleteChangesCommand.UpdateCommand();
            ViewChangesCommand.UpdateCommand();
            UndoChangesCommand.UpdateCommand();
        }

        public RegistryChangesFileInfo SelectedChanges
        {
            get { return _selectedChanges; }
            set
            {
                _selectedChanges = value;
                UpdateButtons();
            }
        }
        /// <summary>
        /// A missing folder yields an empty list. Otherwise every file in the folder is listed,
        /// whatever its extension, in the order Directory.GetFiles returns them, with its creation
        /// time formatted in the invariant culture.
        /// </summary>
        void RefreshChangesList()
        {
            var newCollection = new ObservableCollection<RegistryChangesFileInfo>();

            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var backupFolder = appDataFolder + "\\DalrotiaSpeedup\\RegClean Backup\\";

            if (Directory.Exists(backupFolder))
            {
                var regFiles = Directory.GetFiles(backupFolder);
                foreach (var regFile in regFiles)
                {
                    var fileCreationTime = File.GetCreationTime(regFile);
                    newCollection.Add(new RegistryChangesFileInfo
                    {
                        Created = fileCreationTime.ToString(CultureInfo.InvariantCulture),
                        FilePath = regFile
                    });
                }
            }

            // Replaces the whole collection instead of editing it, then refreshes the buttons
            // because the list changed.
            this[_collections.ChangesList] = newCollection;
            UpdateButtons();
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            RefreshChangesList();

            Update("BackupDateText");
        }

        #endregion Properties

        #region Commands

        bool ChangesSelected
        {
            get
            {
                return SelectedChanges != null;
            }
        }

        /// <summary>
        /// Opens an Explorer window with the backup file selected; the path is quoted so that
        /// spaces in it survive.
        /// </summary>
        void ViewChanges()
        {
            ProcessLauncher.Start("explorer", string.Format("/select, \"{0}\"", SelectedChanges.FilePath));
        }
        ICommand _viewChangesCommand;
        /// <summary>
        /// The command is built on first access and reused afterwards; it can execute only while
        /// ChangesSelected is true.
        /// </summary>
        public ICommand ViewChangesCommand
        {
            get
            {
                return _viewChangesCommand ?? (_viewChangesCommand = new DelegateCommand(() => ViewChanges(), () => ChangesSelected));
            }
        }

        /// <summary>
        /// The file is removed from disk and the list is rebuilt from the folder.
        /// </summary>
        void DeleteChanges()
        {
            File.Delete(SelectedChanges.FilePath);
            RefreshChangesList();
        }
        ICommand _deleteChangesCommand;
        public ICommand DeleteChangesCommand
        {
            get
            {
                return _deleteChangesCommand ?? (_deleteChangesCommand = new DelegateCommand(() => DeleteChanges(), () => ChangesSelected));
            }
        }

        /// <summary>
        /// Only on Yes is the file imported through regedit with /s, which merges it without
        /// regedit's own prompt. The confirmation text includes the entry's creation time.
        /// </summary>
        void RestoreToSelected()
        {
            var confirmation = string.Format(Localization.RestoreRegistryConfirmation, SelectedChanges.Created);
            DialogResult res = MessageBox.Show(confirmation, "Dalrotia System Speedup", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (res == DialogResult.Yes)
            {
                ProcessLauncher.Start("regedit", string.Format("/s \"{0}\"", SelectedChanges.FilePath));
            }
        }

        ICommand _undoChangesCommand;
        public ICommand UndoChangesCommand
        {
            get
            {
                return _undoChangesCommand ?? (_undoChangesCommand = 
                    new DelegateCommand(() => RestoreToSelected(), ()=>ChangesSelected));
            }
        }
        #endregion Commands
    }
}
