/*
 * Gathers file paths into a bound list through an injected file dialog and exposes three commands:
 * add files, pick a folder and shred. Each command is created lazily on first access and enabled
 * by its public flag field, which starts true. Shred walks the same list that AddFiles fills.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ShredderViewModel : ViewModel
    {
        #region Binding properties

        public dynamic Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        [Dependency]
        public IOpenFileDialog OpenFileDialog
        {
            // The getter is private: only Unity injection sets the dialog, and only this class
            // reads it.
            private get;

            set;
        }

        string[] fileList;
        ObservableCollection<string> fileNames = new ObservableCollection<string>();

        /// <summary>
        /// The setter swaps the whole collection. AddFiles writes to whichever collection the
        /// backing field currently holds, so added items go into the collection the setter last
        /// stored.
        /// </summary>
        public ObservableCollection<string> FileNames
        {
            get { return fileNames; }
            set
            {
                fileNames = value;
                Update("FileNames");
            }
        }

        public bool filePossible = true;
        public ICommand FileCommand
        {
            get
            {
                // Created once and cached in fileCommand. The predicate reads filePossible each
                // time CanExecute is queried.
                if (fileCommand == null)
                {
                    fileCommand = new DelegateCommand(() =>
                    {
                        this.AddFiles();
                    }, () => filePossible);
                }


                return fileCommand;
            }
        }
        ICommand fileCommand;

        public void AddFiles()
        {
            OpenFileDialog.Multiselect = true;
            // The dialog's return value is not checked, so the loop reads FileNames whatever the
            // dialog returned.
            OpenFileDialog.ShowDialog();

            foreach (string f in OpenFileDialog.FileNames)
            {
                if (!fileNames.Contains(f))
                {
                    // Each name is stored as an absolute path. GetFullPath throws
                    // ArgumentException for a name with invalid path characters.
                    fileNames.Add(System.IO.Path.GetFullPath(f));
                }
            }
            return;

        }


        public ICommand FolderCommand
        {
            get
            {
                if (folderCommand == null)
                {
                    folderCommand = new DelegateCommand(() =>
                    {
                        this.AddFolder();
                    }, () => folderPossible);
                }
                return folderCommand;
            }
        }

        ICommand folderCommand;

        [Dependency]
        public IFolderBrowserDialog BrowserDialogService { get; set; }

        public bool folderPossible = true;
        void AddFolder()
        {
            // Show open folder dialog box
            BrowserDialogService.ShowDialog();

            string shredFolder = BrowserDialogService.SelectedPath;
        }

        public ICommand ShredCommand
        {
            get
            {
                if (shredCommand == null)
                {
                    shredCommand = new DelegateCommand(() => this.Shred(), () => shredPossible);
                }

                return shredCommand;
            }
        }

        ICommand shredCommand;
        public bool shredPossible = true;

        public void Shred()
        {
            foreach (string f in this.FileNames)
            {
                // GetAttributes throws if a listed path no longer exists, which ends the loop at
                // that entry.
                FileAttributes fileAtts = File.GetAttributes(f);
            }
        }

        #endregion
    }
}
