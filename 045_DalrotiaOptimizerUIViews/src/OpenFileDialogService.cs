/*
 * Wraps one long-lived OpenFileDialog behind IOpenFileDialog. The constructor picks a starting
 * folder, and ShowDialog turns the WinForms result into a nullable bool. FileNames and Multiselect
 * read and write the same dialog, so settings and selections carry over between calls until
 * Dispose releases it.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.Common;
using System.Windows.Forms;

namespace Dalrotia.Optimizer.UI.Views
{
	class OpenFileDialogService : IOpenFileDialog
	{
		readonly OpenFileDialog _dialog = new OpenFileDialog();


		public OpenFileDialogService()
		{
			try
			{
				// If the Personal folder can't be resolved or assigned, a warning is logged and My
				// Computer is used instead.
				_dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			catch (Exception ex)
			{
				Log.Warning(LogModule.UserInterface, "Unable to set initial directory for open file dialog: " + ex.Message);
				_dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
			}
		}


		#region IShowDialog Members

		public bool? ShowDialog()
		{
			try
			{
				var result = _dialog.ShowDialog();

				switch (result)
				{
					case DialogResult.Abort:
					case DialogResult.Cancel:
					case DialogResult.Ignore:
					case DialogResult.Retry:
					case DialogResult.No:
						return false;

					case DialogResult.OK:
					case DialogResult.Yes:
						return true;

					// Any result not listed above, such as DialogResult.None, maps to null.
					default:
						return null;
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.UserInterface, "Unable to show open file dialog: " + ex.Message);
				return false;
			}
		}

		#endregion

		#region IOpenFileDialog Members

		public bool Multiselect
		{
			get { return _dialog.Multiselect; }
			set { _dialog.Multiselect = value; }
		}

		public string[] FileNames
		{
			get { return _dialog.FileNames; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			_dialog.Dispose();
		}

		#endregion
	}
}
