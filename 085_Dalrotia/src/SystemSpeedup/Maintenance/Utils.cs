/*
 * Static helpers for the maintenance process: container setup, per-session file creation,
 * telemetry, connectivity checks, active-session detection and a power-mode reset.
 * CreateSessionFileForUserIfNotExists relies on SessionFileForUserExists and
 * WaitSessionFileForUserExists. SendDailyRealTimeOptimizerBoostValueMixpanelEvent combines
 * GetMedian with SendMixpanelEvent, and IsInternetConnected relies on GetIpAdresses. The telemetry
 * helpers catch and log their own exceptions. IsInternetConnected returns false on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Acp;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using ExceptionModule = Dalrotia.SystemSpeedup.Infrastructure.Exception.Module;
using HostServicesModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Maintenance
{
	public class Utils
	{
		#region Methods

		/// <summary>
		/// Failures inside InitContainer are only logged, so the container returned can be partly
		/// initialised.
		/// </summary>
		public static UnityContainer NewContainer()
		{
			var container = new UnityContainer();
			InitContainer(container);
			return container;
		}

		public static void InitContainer(IUnityContainer container)
		{
			Log.Verbose(LogModule.CoreStarter, "Initializing container");
			try
			{
				// The inner try lets the communication module start even when the exception module
				// fails.
				try
				{
					Log.Info(LogModule.CoreExceptionModule, "Initializing exception module...");
					// Registering by full type name with a container-controlled lifetime makes the
					// named Resolve below return that single registered instance.
					container.RegisterType<IModule, ExceptionModule>(typeof(ExceptionModule).FullName, new ContainerControlledLifetimeManager());
					var module = (ExceptionModule)container.Resolve<IModule>(typeof(ExceptionModule).FullName);
					module.Initialize(false);
				}
				catch (System.Exception exception)
				{
					Log.Error(LogModule.CoreStarter, $"Cannot initialize exception module: {exception.Message}");

				}
				Log.Info(LogModule.CoreExceptionModule, "Initializing communication module...");
				var comModule = (UnityModule)container.Resolve<HostServicesModule>();
				comModule.Initialize();
			}
			catch (System.Exception exception)
			{
				Log.Error(LogModule.CoreService,$"Initializing container error: {exception.Message}");
			}
		}

		public static bool SessionFileForUserExists(int sessionId)
		{
			// A session id of zero or less counts as existing, so no file is ever written for it.
			if (sessionId <= 0)
			{
				return true;
			}

			return File.Exists(UserModeHelper.GetUserVarsFileName(sessionId));
		}

		public static void CreateSessionFileForUserIfNotExists(int sessionId)
		{
			if (SessionFileForUserExists(sessionId))
			{
				Log.Info(LogModule.CoreStarter, "Session file for current user already exists, nothing to do");
				return;
			}

			// For another session, the host is asked to run the starter with "-umh" in that
			// session. If Connect fails, control falls through to writing the file from this
			// process (2).
			if (sessionId != Process.GetCurrentProcess().SessionId) // not the same as starter process session id
			{
				Log.Info(LogModule.CoreStarter, "Writing session file for current user (1)");
				var client = new OptimizerHostCommandsClient();
				if (client.Connect())
				{
					var exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe");
					var parameters = "-umh";
					client.StartProcess("SystemSpeedupWriteSessionFile", exePath, parameters, sessionId);
					client.Disconnect();

					// Blocks at most five seconds and returns even when the file never appears.
					WaitSessionFileForUserExists(sessionId);

					return; // done
				}
			}

			Log.Info(LogModule.CoreStarter, "Writing session file for current user (2)");
			GlobalFunctions.WriteSessionFile(true);
		}

		private static void WaitSessionFileForUserExists(int sessionId)
		{
			var waitEvent = new ManualResetEvent(false);
			// The callback from UserModeHelper signals the event that the wait below blocks on.
			var usrSession = new UserModeHelper(sessionId, delegate(int id)
			{
				waitEvent.Set();
			});

			if (!waitEvent.WaitOne(5000))
			{
				Log.Warning(LogModule.CoreStarter, "Waiting for session file exists timeout reached");
			}
		}

		/// <summary>
		/// Reads the binary serial (an empty array when absent), decrypts it, then returns whatever
		/// ValidateSerial yields.
		/// </summary>
		private static string GetLicenseSerial()
		{
			// First read it
			byte[] data = (byte[])RegistryHelper.ReadBinary("HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\Speedup\\MyA", "serial", new byte[0]);
			// Then decrypt
			string text = MyAHelper.Decrypt(data);
			// And validate it
			text = MyAHelper.ValidateSerial(text);
			return text;
		}

		public static void SendAmeStatus()
		{
			try
			{
				// A missing value defaults to 1, so telemetry is on unless the value is set to
				// something other than 1.
				if (RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "Telemetry"), "Enabled", 1) == 1)
				{
					Log.Verbose(LogModule.Maintenance, "Sending AME status");

					var acpClient = new AcpClient();
					// If the connection fails, nothing is sent and nothing is logged.
					if (acpClient.Connect("speedupamestatus", 0))
					{
						var ameHelper = new AmeHelper();
						ameHelper.SendApplicationStatus(acpClient, GetLicenseSerial());
					}
				}
			}
			catch (System.Exception exception)
			{
				Log.Error(LogModule.Maintenance, $"Cannot send AME status: {exception.Message}");
			}
		}

		public static bool IsAnyUserLoggedOn()
		{
			// A user counts as logged on when at least one process runs under the shell's file
			// name.
			var explorerName = Path.GetFileNameWithoutExtension(Impersonate.GetExplorerName());
			return Process.GetProcessesByName(explorerName).Any();
		}

		public static void SendMixpanelEvent(string name, string section, string value)
		{
			SendMixpanelEvent(name, new List<string> { section }, new List<string> { value });
		}

		public static void SendMixpanelEvent(string name, List<string> sections, List<string> values)
		{
			try
			{
				// Pairs are cut to the shorter list: sections [a, b] with values [1] give "a=1;".
				var count = Math.Min(sections.Count, values.Count);
				var parameters = "";
				for (int i = 0; i < count; i++)
				{
					parameters += $"{sections[i]}={values[i]};";
				}

				Log.Verbose(LogModule.Maintenance, $"Sending tracking event {name} ({parameters})");
				// Each event is flushed at once rather than batched.
				ApiMixpanel.MixpanelV1NewEvent(1, name, parameters);
				ApiMixpanel.MixpanelV1FlushEvents();
			}
			catch (System.Exception exception)
			{
				Log.Error(LogModule.Maintenance, $"Tracking error: {exception.Message}");
			}
		}

		public static void SendDailyRealTimeOptimizerBoostValueMixpanelEvent()
		{
			try
			{
				CommonFunctions.SetEnglishCulture();

				var filesPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\Dalrotia\\SystemSpeedup";
				var allDailyBoostFiles = Directory.GetFiles(filesPath, "RTO_*.log");
				foreach (var file in allDailyBoostFiles)
				{
					try
					{
						// detect if file is older than today

						var datePart = file.Substring(file.IndexOf("RTO_") + 4, 8);
						var dt = DateTime.ParseExact(datePart, "yyyyMMdd", CultureInfo.InvariantCulture);
						// Files dated today are left alone, since only earlier dates are processed
						// and deleted.
						if (dt < DateTime.Now.Date)
						{
							// old file detected

							// read boost values
							var allBoostValues = File.ReadAllLines(file).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();

							// Files with zero or one value send no event but are still deleted.
							if (allBoostValues.Count > 1)
							{
								// calculate average & median and send event
								var average = allBoostValues.Average().ToString("F2", CultureInfo.InvariantCulture);
								var median = GetMedian(allBoostValues).ToString("F2", CultureInfo.InvariantCulture);
								SendMixpanelEvent(MixpanelEventName.SpeedupStatistics.ToString(), new List<string>
								{
									MixpanelEventKey.Type.ToString(),
									MixpanelEventKey.RTOboostValueAverage.ToString(),
									MixpanelEventKey.RTOboostValueMedian.ToString(),
								},
								new List<string>
								{
									"RTOBoostValue",
									average,
									median
								});
							}

							// delete file
							File.Delete(file);
						}
					}
					catch (System.Exception exception)
					{
						Log.Warning(LogModule.CoreStarter, exception.Message);
					}
				}
			}
			catch (System.Exception exception)
			{
				Log.Warning(LogModule.CoreStarter, exception.Message);
			}
		}

		/// <summary>
		/// Sorts a copy, so the caller's list keeps its order. [3,1,2,4] sorts to [1,2,3,4] and
		/// gives (2+3)/2 = 2.5; [5,1,3] gives 3. Callers pass at least two values.
		/// </summary>
		private static double GetMedian(List<double> allBoostValues)
		{
			var values = allBoostValues.ToArray();
			Array.Sort(values);

			var valuesCount = values.Length;
			var isEvenValuesCount = (valuesCount % 2) == 0;

			if (isEvenValuesCount)
			{
				var first = values[(valuesCount / 2) - 1];
				var second = values[valuesCount / 2];
				return (first + second) / 2;
			}

			return values[valuesCount / 2];
		}

		/// <summary>
		/// Any resolution failure becomes a single IPAddress.None, which IsInternetConnected treats
		/// as offline.
		/// </summary>
		private static IPAddress[] GetIpAdresses(string hostName)
		{
			try
			{
				return Dns.GetHostAddresses(hostName);
			}
			catch (System.Exception)
			{
				return new[] { IPAddress.None };
			}
		}

		public static bool IsInternetConnected()
		{
			try
			{
				var ipAddresses = GetIpAdresses("dalrotia.com");
				// An empty address array makes First throw, and the catch turns that into false.
				if (ipAddresses != null && !Equals(ipAddresses.First(), IPAddress.None))
				{
					var pingSender = new Ping();
					// Only the first resolved address is pinged, once.
					var result = pingSender.Send(ipAddresses.First());
					return result?.Status == IPStatus.Success;
				}

				return false;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public static int DetectActiveUserSessionId()
		{
			// Falls back through three process names in order, taking the session of the first
			// match; each step runs only while no positive id has been found.
			var sessionId = GlobalFunctions.DetectCurrentUserSessionId();

			if (sessionId <= 0)
			{
				var processes = Process.GetProcessesByName("Dalrotia.Systray");
				if (processes.Any())
				{
					sessionId = processes.First().SessionId;
				}
			}

			if (sessionId <= 0)
			{
				var processes = Process.GetProcessesByName("avgnt");
				if (processes.Any())
				{
					sessionId = processes.First().SessionId;
				}
			}

			if (sessionId <= 0)
			{
				var processes = Process.GetProcessesByName("explorer");
				if (processes.Any())
				{
					sessionId = processes.First().SessionId;
				}
			}

			Log.Info(LogModule.CoreStarter, $"Detected active user session Id: {sessionId}");
			return sessionId;
		}

		/// <summary>
		/// PowerMode is one of the values RevertAndRemovePowerModes deletes.
		/// </summary>
		public static void ResetPowerMode()
		{
			var keyPath = Path.Combine(GlobalDefinitions.RegKey, "Power Profiles");

			// Reset PowerMode to Balanced
			RegistryHelper.WriteInteger(keyPath, "PowerMode", 1);
		}
		#endregion
	}
}
