/*
 * Shows a folder picker rooted at My Computer and exposes the chosen folder through SelectedPath,
 * logging failures instead of throwing.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.Common;
using System.Windows.Forms;

namespace Dalrotia.Optimizer.UI.Views
{
	class FolderBrowserDialogService : IFolderBrowserDialog
	{
		#region IFolderBrowserDialog Members

		public string SelectedPath
		{
			get;
			set;
		}

		#endregion

		#region IShowDialog Members

		public bool? ShowDialog()
		{
			try
			{
				var dialog = new FolderBrowserDialog();
				dialog.RootFolder = Environment.SpecialFolder.MyComputer;

				var result = dialog.ShowDialog();

				// The path is copied even when the user cancels; only the return value tells
				// whether to use it.
				SelectedPath = dialog.SelectedPath;

				return result == DialogResult.OK;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.UserInterface, "Unable to show folder browser dialog: " + ex.Message);
				return false;
			}
		}

		#endregion
	}
}
