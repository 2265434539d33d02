/*
 * Dispatches on command-line switches to one of three modes. With "-umh" it writes the session
 * file and, when "-stest" is also given, creates a scheduler.test marker in the session directory.
 * With "-launch" it shell-executes everything that follows that switch on the raw command line.
 * Otherwise, unless the setup mutex exists, it waits for the scheduler.test marker; if none
 * appears, it re-runs itself with "-umh" as the original user and asks the optimizer host to start
 * the maintenance executable. The marker file is the handshake between those runs, since one
 * writes it and the other polls for it and deletes it.
 */
using Dalrotia.Optimizer.Common.Tools; 
using Dalrotia.Optimizer.Core.Common.Library;
using System;
using System.Diagnostics; 
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Dalrotia.Optimizer.Core.Common.Starter
{
	class Program
	{
		static void Main(string[] args)
		{
			// Registered before the try block so that exceptions the catch below cannot see, such
			// as ones on other threads, are still logged and reported.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			try
			{
				Log.Init("Optimizer", "Optimizer");

				GlobalFunctions.SetEnglishCulture();

				Log.Info(LogModule.Manager, "Cmd: " + Environment.CommandLine);

				// create UMH only
				if (Utils.ParamExists(args, "-umh"))
				{
					// Returning here means "-umh" overrides every other mode, and "-stest" is only
					// honoured together with "-umh".
					GlobalFunctions.WriteSessionFile(true);

					if (Utils.ParamExists(args, "-stest"))
					{
						Scheduler.MarkSchedulerWorks();
					}

					return;
				}

				// run an application
				if (Utils.ParamExists(args, "-launch"))
				{
					// get the cmd
					string cmd = Environment.CommandLine;
					// The raw command line is searched instead of args so that the quoting and
					// spacing of the launched command survive. A trailing "-launch" with no
					// following space is not found and is logged as an error.
					int pos = cmd.IndexOf("-launch ", StringComparison.InvariantCultureIgnoreCase);
					if (pos < 0)
					{
						Log.Error(LogModule.Manager, "Can't launch an application: launch-arguments are not found");
						return;
					}

					// take the command after -launch e.g. "c:\windows\system32\cmd.exe /c cls"
					pos = cmd.IndexOf(' ', pos);
					// The space found is the one inside "-launch ", so pos+1 starts the command.
					// For example, "x.exe -launch c:\windows\system32\cmd.exe /c cls" yields
					// "c:\windows\system32\cmd.exe /c cls".
					cmd = cmd.Substring(pos + 1);
					if (String.IsNullOrEmpty(cmd))
					{
						Log.Error(LogModule.Manager, "Can't launch an application: launch-arguments are empty");
						return;
					}

					Log.Info(LogModule.Manager, "ShellExec: " + cmd);
					ProcessLauncher.ShellExec(cmd);
					return;
				}

				// run delayed boot optimizer
				if (Utils.SetupMutexExists())
				{
					Log.Error(LogModule.Manager, "Cannot start delayed items because setup is currently running");
				}
				else
				{
					// This can block for about a minute while the file is polled.
					bool cs = Scheduler.CheckIfSchedulerWorks();
					if (!cs)
					{
						// first write UMH
						Utils.WriteUMH();

						// run delayed boot optimizer with OH command
						Dalrotia.Optimizer.Common.Tools.OptimizerHostClient.OptimizerHostCommandsClient oh = new Dalrotia.Optimizer.Common.Tools.OptimizerHostClient.OptimizerHostCommandsClient();
						if (oh.Connect())
						{
							// The session id of this process is passed to the maintenance
							// executable as its argument.
							var sessionid = Process.GetCurrentProcess().SessionId;
							var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.Maintenance.exe");

							// run the BO maintenance.
							// don't check return value.
							var param = String.Format("-delayloadbootoptimizer {0}", sessionid);
							// If StartProcess throws, Disconnect is skipped and the outer catch
							// handles the exception.
							oh.StartProcess("OptimizerDelayedBootOptimizer", path, param, 0);

							oh.Disconnect();
						}
						else
							Log.Error(LogModule.Manager, "Cannot start delayed items because optimizer host is not available");
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and reported, and Main then returns normally.
				Log.Error(LogModule.Unknown, "Unhandled exception: " + ex.Message);
				GlobalFunctions.CreateErrorReport(ex);
			}
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject need not derive from Exception, so its text is wrapped in one to
			// keep logging uniform.
			Exception ex = e.ExceptionObject as Exception;
			if (ex == null)
				ex = new Exception(e.ExceptionObject.ToString());

			Log.Fatal(LogModule.Unknown, "Unhandled Common Starter Exception: " + ex);

			GlobalFunctions.CreateErrorReport(ex);
		}
	}

	static public class Scheduler
	{
		public static void MarkSchedulerWorks()
		{
			string filePath = Path.Combine(UserModeHelper.FullSessionDir, "scheduler.test");
			// There are at most five attempts 250 ms apart; if all of them fail, the method gives
			// up without logging.
			for (int i = 0; i < 5; ++i)
			{
				if (FileUtils.WriteAllTextToFile(filePath, "1") == true)
					break;

				Thread.Sleep(250);
			}
		}

		public static bool CheckIfSchedulerWorks()
		{
			Log.Info(LogModule.Manager, "Check if scheduler works");

			string filePath = Path.Combine(UserModeHelper.FullSessionDir, "scheduler.test");
			// i runs from 0 to 60 inclusive, so there are 61 checks 1 s apart. i is logged as the
			// number of seconds waited.
			for (int i = 0; i <= 60; ++i)
			{
				if (File.Exists(filePath))
				{
					Log.Info(LogModule.Manager, string.Format("Scheduler check took {0} sec.", i));

					try
					{
						// The marker is deleted so that a later check cannot succeed on a stale
						// file. A failed delete is only logged and the check still reports true.
						File.Delete(filePath);
					}
					catch (Exception e)
					{
						Log.Error(LogModule.Manager, "Can't delete check scheduler file, error: " + e.Message);
					}

					return true;
				}

				Thread.Sleep(1000);
			}

			Log.Error(LogModule.Manager, "Scheduler check failed!");
			return false;
		}
	}

	static public class Utils
	{
		// whether the given arg exists in the arg list (case is insensitive)
		public static bool ParamExists(string[] args, string param)
		{
			// Whole tokens are compared, so "-umh" does not match "-umhx". A null element in args
			// would throw here.
			bool ret = args.Any(arg => arg.ToLower(CultureInfo.InvariantCulture).Equals(param.ToLower(CultureInfo.InvariantCulture)));
			Log.Verbose(LogModule.Manager, string.Format("Parameter {0} found: {1}", param, ret));
			return ret;
		}

		public static void SetRegistryValue(string key, string name, string value)
		{
			try
			{
				// open the key within local machine using path as string
				var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Optimizer\" + key, true);
				if (regKey != null)
				{
					regKey.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
					regKey.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Unknown, String.Format("Unable to set registry value {0}: {1}", name, ex.Message));
			}
		}

		public static void SetRegistryValueIfNotExists(string key, string name, string value)
		{
			// An existing value that is empty is treated as missing and is overwritten.
			if (GetRegistryValue(key, name, "").Equals(""))
				SetRegistryValue(key, name, value);
		}

		public static string GetRegistryValue(string key, string name, string defValue)
		{
			// This call is outside any try, so exceptions from opening the key reach the caller.
			var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Optimizer\" + key, false);
			if (regKey != null)
				try
				{
					// A value of any registry kind is returned through ToString.
					object val = regKey.GetValue(name); // no cast and check
					if (val != null)
						return val.ToString();
				}
				finally
				{
					regKey.Close();
				}

			return defValue;
		}

		public static bool SetupMutexExists()
		{
			try
			{
				// OpenExisting throws when the mutex is absent or access is refused. Every
				// exception maps to false, and the handle is disposed at once because only its
				// existence matters.
				Mutex.OpenExisting("OPTIMIZER-FFF53A3E-5F55-4DD4-B68B-F73D5378E9B5", System.Security.AccessControl.MutexRights.Synchronize).Dispose();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void WriteUMH()
		{
			try
			{
				Log.Verbose(LogModule.Manager, "Writing UMH as original user");
				// The bool result is ignored. Only an exception, such as a failure to load the
				// DLL, triggers the fallback, which starts the process under the current user.
				UserShell.ShellExecuteAsOriginalUser(Assembly.GetEntryAssembly().Location, "-umh", "", "", 0);
			}
			catch (Exception ex)
			{
				Log.Warning(LogModule.Unknown, "Cannot write UMH as original user: " + ex.Message);
				try
				{
					Process.Start(Assembly.GetEntryAssembly().Location, "-umh");
				}
				catch (Exception ex2)
				{
					Log.Warning(LogModule.Unknown, "Cannot write UMH as original user(2): " + ex2.Message);
				}
			}
		}
	}

	public static class UserShell
	{
		/// <summary>
		/// The native export takes UTF-16 string arguments, as the LPWStr marshalling requires.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Dalrotia.Optimizer.Core.Common.UserShell.dll")]
		public static extern bool ShellExecuteAsOriginalUser([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String exeName,
																							[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String parameters,
																							[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String directory,
																							[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String verb,
																							Int32 show);
	}
}
