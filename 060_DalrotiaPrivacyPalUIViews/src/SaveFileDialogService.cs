/*
 * Adapts one reusable Windows Forms save-file dialog to ISaveFileDialog. Filter and InitialDir are
 * write-only pass-throughs, and FileName can be read after the dialog closes. Dispose releases the
 * dialog.
 */
using System;
using Dalrotia.PrivacyPal.UI.Common;
using System.Windows.Forms;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public class SaveFileDialogService : ISaveFileDialog, IDisposable
    {
        private readonly SaveFileDialog _dialog = new SaveFileDialog();

        public string Filter
        {
            set { _dialog.Filter = value; }
        }

        public string InitialDir
        {
            set { _dialog.InitialDirectory = value; }
        }

        public string FileName
        {
            get { return _dialog.FileName;  }
            set
            {
                _dialog.FileName = value;
            }
        }

        #region Implementation of IShowDialog

        /// <summary>
        /// Unlike the open-file service, exceptions from showing are not caught here. OK or Yes
        /// give true, the other listed results give false, and anything else gives null.
        /// </summary>
        public bool? ShowDialog()
        {
            DialogResult result = _dialog.ShowDialog();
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

        #endregion

        public void Dispose()
        {
            _dialog.Dispose();
        }
    }
}
