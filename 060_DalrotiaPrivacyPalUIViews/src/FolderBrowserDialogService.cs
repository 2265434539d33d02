/*
 * Wraps a Windows Forms folder picker behind IFolderBrowserDialog. ShowDialog builds a fresh
 * dialog from SelectedPath and KeepLastPath, shows it, and copies the dialog's path back into
 * SelectedPath whichever button closed it. It reports true only for OK.
 */
using Dalrotia.PrivacyPal.UI.Common;

namespace Dalrotia.PrivacyPal.UI.Views
{
    internal class FolderBrowserDialogService : IFolderBrowserDialog
    {
        public string SelectedPath { get; set; }
        public bool KeepLastPath { get; set; }

        public bool? ShowDialog()
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();

            // Without KeepLastPath or a stored path, browsing starts at My Computer. Otherwise it
            // starts at the Desktop with the previous path preselected.
            if (!KeepLastPath || string.IsNullOrEmpty(SelectedPath))
            {
                openFolderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            }
            else
            {
                openFolderDialog.RootFolder = System.Environment.SpecialFolder.Desktop;
                openFolderDialog.SelectedPath = SelectedPath;
            }

            System.Windows.Forms.DialogResult result = openFolderDialog.ShowDialog();

            SelectedPath = openFolderDialog.SelectedPath;
            
            return result == System.Windows.Forms.DialogResult.OK;
        }
    }
}
