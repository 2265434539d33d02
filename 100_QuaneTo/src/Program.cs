/*
 * Starts the UI application with this process's raw argument text. On Vista or higher, if a
 * running instance holds a session file, it instead writes the arguments to a matching .inf file
 * and exits. CheckFileBusy counts a session file as busy when it exists and cannot be deleted.
 */
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;


namespace QuaneTo
{
	internal static class Program
	{
		/// <summary>
		///   The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			var commandLine = GetCmdParams();

			Log.Info(LogModule.UI, string.Format("Command line parameters: \"{0}\"", commandLine));

			if (UserModeHelper.IsWinVistaOrHigher())
			{
				// A session file that survives deletion is taken as held open by another instance.
				if (CheckFileBusy("ui.ssn") || CheckFileBusy("tray.ssn"))
				{
					Log.Info(LogModule.UI, "Initiate start via a running instance");

					string fName;
					// When both files are busy, the tray instance receives the arguments.
					if (CheckFileBusy("tray.ssn"))
					{
						fName = Path.Combine(UserModeHelper.FullSessionDir, "tray.inf");
					}
					else
					{
						fName = Path.Combine(UserModeHelper.FullSessionDir, "ui.inf");
					}

					//in case of empty parameter, the file is not saved 
					if(string.IsNullOrEmpty(commandLine))		
						commandLine = " ";

					try
					{
						File.WriteAllText(fName, commandLine);
					}
					catch (Exception ex)
					{
						Log.Error(LogModule.UI, ex.Message);
					}

					return;
				}

				ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", commandLine);
			}
			else
			{
				ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", commandLine);
			}
		}

		private static bool CheckFileBusy(string fileName)
		{
			string fPath = Path.Combine(UserModeHelper.FullSessionDir, fileName);
			if (File.Exists(fPath))
			{
				try
				{
					File.Delete(fPath);
				}
				catch (Exception)
				{
				}
			}

			// True only when the file existed and the delete failed; a successful delete removes
			// the file as a side effect.
			return File.Exists(fPath);
		}

		private static string GetCmdParams()
		{
			string[] args = Environment.GetCommandLineArgs();
			
			if (args.Length < 2)
				return "";
			
			string commandLine = Environment.CommandLine;
			int idx = commandLine.IndexOf(AppDomain.CurrentDomain.FriendlyName,
										  StringComparison.InvariantCultureIgnoreCase);
			if (idx == -1)
				return "";

			idx += AppDomain.CurrentDomain.FriendlyName.Length;

			// Example: with "C:\x\QuaneTo.exe" -a b and that file name found, the next space
			// follows the closing quote, giving "-a b".
			idx = commandLine.IndexOf(' ', idx);
			if (idx == -1)
				return "";

			// Returns the raw text after the first space that follows the executable name.
			return commandLine.Substring(idx + 1);
		}
	}
}
