/*
 * Static helpers for the maintenance process. They build a Unity container with the exception and
 * communication modules, and make sure a per-session user file exists, asking the host service to
 * start a helper inside another session when needed. They also send status and tracking events,
 * turn past daily RTO boost logs into statistics, probe internet connectivity, and work out the
 * active user session. The methods are independent of one another, and most failures are logged
 * instead of thrown.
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
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;


namespace Dalrotia.SystemSpeedup.Maintenance
{
    public class Utils
    {
        /// <summary>
        /// The container is returned even when initialization failed, because InitContainer only
        /// logs its errors.
        /// </summary>
        public static UnityContainer NewContainer()
        {
            var retVal = new UnityContainer();
            InitContainer(retVal);
            return retVal;
        }

        public static void InitContainer(IUnityContainer container)
        {
            Log.Verbose(LogModule.Default, "Initializing container");
            try
            {
                // The inner try lets the communication module still be initialized when the
                // exception module fails.
                try
                {
                    Log.Info(LogModule.Services, "Initializing exception module...");
                    // The type is registered under its full name with a container-controlled
                    // lifetime, so the resolve by the same name below returns that single
                    // instance, which is then initialized.
                    container.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName,
                        new ContainerControlledLifetimeManager());
                    ((Infrastructure.Exception.Module)container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName)).Initialize();
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.Default, $"Cannot initialize exception module: {e.Message}");
                }

                Log.Info(LogModule.Services, "Initializing communication module...");
                ((UnityModule)container.Resolve<Core.Host.Services.Module>()).Initialize();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Host, $"Initializing container error: {e.Message}");
            }
        }

        public static bool SessionFileForUserExists(int sessionId)
        {
            // Zero or negative ids mean there is no user session, so they count as existing and no
            // file is ever created for them.
            if (sessionId <= 0)
                return true;

            return File.Exists(UserModeHelper.GetUserVarsFileName(sessionId));
        }

        public static void CreateSessionFileForUserIfNotExists(int sessionId)
        {
            if (SessionFileForUserExists(sessionId))
            {
                Log.Info(LogModule.Default, "Session file for current user already exists, nothing to do");
                return;
            }

            // The file for another session is written from inside that session: the host service
            // starts the starter with "-umh" and the session id. If the connection fails, control
            // falls through to a direct write from this process.
            if (sessionId != Process.GetCurrentProcess().SessionId)
            {
                Log.Info(LogModule.Default, $"Writing session file for current user (1)");

                var client = new OptimizerHostCommandsClient();
                if (client.Connect())
                {
                    var startupCommand = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "Dalrotia.SystemSpeedup.Core.Common.Starter.exe");
                    client.StartProcess("SystemSpeedupWriteSessionFile", startupCommand, "-umh", sessionId);
                    client.Disconnect();

                    // Blocks for at most five seconds and returns whether or not the file
                    // appeared.
                    WaitSessionFileForUserExists(sessionId);

                    return;
                }
            }

            Log.Info(LogModule.Default, $"Writing session file for current user (2)");
            GlobalFunctions.WriteSessionFile();
        }

        private static void WaitSessionFileForUserExists(int sessionId)
        {
            var waitEvent = new ManualResetEvent(false);

            // The helper instance is not kept; only its callback matters, because it sets the
            // event that the wait below observes.
            new UserModeHelper(sessionId, id => { waitEvent.Set(); });

            // On timeout the method only logs a warning, and the caller carries on as if the file
            // had been written.
            if (!waitEvent.WaitOne(5 * 1000))
                Log.Warning(LogModule.Default, "Waiting for session file exists timeout reached");
        }

        private static string GetLicenseSerial()
        {
            // When the registry value is missing, the empty byte array default is what gets
            // decrypted and validated.
            var encSerial = RegistryHelper.ReadBinary(@"HKEY_LOCAL_MACHINE\Software\Dalrotia\Speedup\MyA", "serial", new byte[0]);
            var decSerial = MyAHelper.Decrypt(encSerial);
            var serial = MyAHelper.ValidateSerial(decSerial);

            return serial;
        }

        public static void SendAmeStatus()
        {
            try
            {
                // Telemetry counts as enabled when the value is missing, because the default is 1;
                // any other stored value skips sending.
                if (RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "Telemetry"), "Enabled", 1) == 1)
                {
                    Log.Verbose(LogModule.Connectivity, "Sending AME status");
                    var client = new AcpClient();
                    if (client.Connect("speedupamestatus"))
                    {
                        AmeHelper ameHelper = new AmeHelper();
                        // The status is sent only after a successful connect. Errors from reading
                        // the license serial are caught and logged like connection errors.
                        ameHelper.SendApplicationStatus(client, GetLicenseSerial());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Connectivity, $"Cannot send AME status: {e.Message}");
            }
        }

        public static bool IsAnyUserLoggedOn()
        {
            // Any process with the shell's name counts as a logged-on user, whatever session it
            // runs in.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Impersonate.GetExplorerName())).Any();
        }

        public static void SendMixpanelEvent(string name, string section, string value)
        {
            SendMixpanelEvent(name, new List<string> { section }, new List<string> {  value });
        }

        public static void SendMixpanelEvent(string name, List<string> sections, List<string> values)
        {
            try
            {
                // Entries beyond the shorter list are dropped. For example, sections [a, b] with
                // values [1] give "a=1;".
                var count = Math.Min(sections.Count, values.Count);
                string eventInfo = "";

                for (var i = 0; i < count; i++)
                {
                    eventInfo = eventInfo + $"{sections[i]}={values[i]};";
                }

                Log.Verbose(LogModule.Connectivity, $"Sending tracking event {name} ({eventInfo})");
                ApiMixpanel.MixpanelV1NewEvent(1, name, eventInfo);
                // Each event is flushed right away instead of being batched.
                ApiMixpanel.MixpanelV1FlushEvents();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Connectivity, $"Tracking error: {e.Message}");
            }
        }

        public static void SendDailyRealTimeOptimizerBoostValueMixpanelEvent()
        {
            try
            {
                CommonFunctions.SetEnglishCulture();

                var logFiles = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup", "RTO_*.log");

                foreach (var file in logFiles)
                {
                    try
                    {
                        // The eight characters after "RTO_" must be in yyyyMMdd form. Otherwise
                        // ParseExact throws, the file is logged and skipped, and it stays on disk.
                        DateTime date = DateTime.ParseExact(file.Substring(file.IndexOf("RTO_") + 4, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
                        // if this file contains data that is older than today, ship it out to mixpanel
                        if (date < DateTime.Now.Date)
                        {
                            // Every line must parse as an invariant-culture number; a single bad
                            // line aborts the whole file and leaves it in place.
                            var allBoostValues = File.ReadAllLines(file).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
                            // Files with fewer than two values are not reported, but they are
                            // still deleted below.
                            if (allBoostValues.Count > 1)
                            {
                                var average = allBoostValues.Average().ToString("F2", CultureInfo.InvariantCulture);
                                var median = GetMedian(allBoostValues).ToString("F2", CultureInfo.InvariantCulture);

                                SendMixpanelEvent(MixpanelEventName.StatisticsNames.ToString(),
                                        new List<string> { MixpanelEventKey.Names.ToString(), MixpanelEventKey.RTOAverageBoostValue.ToString(), MixpanelEventKey.RTOMedianBoostValue.ToString() },
                                        new List<string> { "RTOBoostValue", average, median });
                            }
                            // Deleting the file after processing reports each past day at most
                            // once, and today's file is never touched because of the date check.
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(LogModule.Default, ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Default, ex.Message);
            }
        }
        /// <summary>
        /// Sorts a copy of the values. For example, [4,1,3,2] sorts to [1,2,3,4] with n=4 and gives
        /// (2+3)/2 = 2.5, while [5,1,3] gives 3. The only caller passes at least two values.
        /// </summary>
        private static double GetMedian(List<double> allBoostValues)
        {
            double[] data = allBoostValues.ToArray();

            Array.Sort(data);

            int n = data.Length;
            if (n % 2 == 0)
            {
                double a = data[n / 2 - 1];  
                double b = data[n / 2];      

                return (a + b) / 2.0;
            }
            else
            {
                return data[n / 2];
            }
        }

        private static IPAddress[] GetIpAdresses(string hostName)
        {
            try
            {
                return Dns.GetHostAddresses(hostName);
            }
            catch (Exception)
            {
                // A lookup failure becomes the None sentinel, which makes IsInternetConnected
                // return false.
                return new[] { IPAddress.None };
            }
        }

        public static bool IsInternetConnected()
        {
            try
            {
                IPAddress[] ips = GetIpAdresses("dalrotia.com");
                // An empty address array makes First() throw, and the catch below turns that into
                // false.
                if (ips != null && !Equals(ips.First(), IPAddress.None))
                {
                    Ping ping = new Ping();
                    // Only a successful ping counts, so a host that resolves but does not answer
                    // ICMP is reported as offline.
                    return ping.Send(ips.First())?.Status == IPStatus.Success;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Falls back in order to the sessions of the first "Dalrotia.Systray", "avgnt" and
        /// "explorer" processes. The result stays at zero or below when none of these sources
        /// produces a positive id.
        /// </summary>
        public static int DetectActiveUserSessionId()
        {
            var result = GlobalFunctions.DetectCurrentUserSessionId();
            if (result <= 0)
            {
                var systrayPrc = Process.GetProcessesByName("Dalrotia.Systray");

                if (systrayPrc.Any())
                    result = systrayPrc.First().SessionId;
            }

            if (result <= 0)
            {
                var antivirusPrc = Process.GetProcessesByName("avgnt");
                if (antivirusPrc.Any())
                    result = antivirusPrc.First().SessionId;
            }

            if (result <= 0)
            {
                var explorerPrc = Process.GetProcessesByName("explorer");
                if (explorerPrc.Any())
                    result = explorerPrc.First().SessionId;
            }

            Log.Info(LogModule.Default, $"Detected active user session Id: {result}");
            return result;
        }

        public static void ResetPowerMode()
        {
            // Writes the fixed value 1 to PowerMode under the Power Profiles key.
            RegistryHelper.WriteInteger(Path.Combine(GlobalDefinitions.RegKey, "Power Profiles"),
                "PowerMode", 1);
        }
    }
}
