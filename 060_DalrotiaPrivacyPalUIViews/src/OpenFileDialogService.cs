/*
 * Adapts one reusable Windows Forms open-file dialog to IOpenFileDialog, and its properties pass
 * straight through to that dialog. ShowDialog picks the start folder and shows the dialog. It also
 * records the folder of the first chosen file, which the next call uses when KeepLastPath is set.
 * Failures are logged and reported as false, and Dispose releases the dialog.
 */
using System;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.UI.Common;
using Path = System.IO.Path;

namespace Dalrotia.PrivacyPal.UI.Views
{
    internal class OpenFileDialogService : IOpenFileDialog, IDisposable
    {
        private readonly OpenFileDialog _dialog = new OpenFileDialog();
        private string _lastPath;

        public bool? ShowDialog()
        {
            DialogResult result;
            try
            {
                // Starts in the user's documents folder unless KeepLastPath is on and an earlier
                // call recorded a folder.
                if (!KeepLastPath || string.IsNullOrEmpty(_lastPath))
                    _dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                else
                    _dialog.InitialDirectory = _lastPath;

                try
                {
                    result = _dialog.ShowDialog();
                }
                finally
                {
                    // Sits in finally so the remembered folder is updated even when ShowDialog
                    // throws, before the outer catch logs the error.
                    if (_dialog.FileNames.Length > 0)
                        _lastPath = Path.GetDirectoryName(_dialog.FileNames[0]);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UserInterface, string.Format("Unable to show open file dialog: {0}", ex.Message));
                return false;
            }

            // OK and Yes count as accepted and the other listed results as declined. Any other
            // value, such as None, yields null.
            switch (result)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    return true;
                case DialogResult.Cancel:
                case DialogResult.No:
                case DialogResult.Abort:
                case DialogResult.Retry:
                case DialogResult.Ignore:
                    return false;
                default:
                    return null;
            }
        }

        public bool ValidateNames
        {
            get { return _dialog.ValidateNames; }
            set { _dialog.ValidateNames = value; }
        }

        public bool CheckFileExists
        {
            get { return _dialog.CheckFileExists; }
            set { _dialog.CheckFileExists = value; }
        }

        public bool CheckPathExists
        {
            get { return _dialog.CheckPathExists; }
            set { _dialog.CheckPathExists = value; }
        }

        public bool Multiselect
        {
            get { return _dialog.Multiselect; }
            set { _dialog.Multiselect = value; }
        }

        public string FileName
        {
            get { return _dialog.FileName; }
            set { _dialog.FileName = value; }
        }

        public string Filter
        {
            get { return _dialog.Filter; }
            set { _dialog.Filter = value; }
        }

        /// <summary>
        /// Read-only. With Multiselect on it holds every chosen file, and its first entry sets the
        /// remembered folder.
        /// </summary>
        public string[] FileNames
        {
            get { return _dialog.FileNames; }
        }
        
        public bool KeepLastPath { get; set; }

        public void Dispose()
        {
            _dialog.Dispose();
        }
    }
}
