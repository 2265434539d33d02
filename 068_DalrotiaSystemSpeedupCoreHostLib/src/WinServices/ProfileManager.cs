/*
 * Builds a cached, case-insensitive map of the installed Windows services, wrapping each
 * ServiceController in a WinService and linking each service to the services that depend on it.
 * Snapshots copy only name, start type and status from that map. GetDifference compares such a
 * snapshot with the live map and reports changed, removed and added services. Profiles are read
 * through a BoostProfileDefinitionParser, and each one is bound to this manager and the settings
 * object. CurrentProfile lazily creates one RestoreFile for this manager, and static helpers write
 * and read a semicolon-separated service list.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Cin = Dalrotia.SystemSpeedup.Core.Common.Library;

    public class ProfileManager : IProfileManager
    {
        const string ProfileDefintionSDFFile = "sdf\\BoostProfiles.sdf";
        const string ProfileDefintionCsvFile = "BoostProfiles.csv";

        /// <summary>
        /// Passed to every WinService created in GetWindowsServices.
        /// </summary>
        private IServiceConfigurator config;
        BoostProfileDefinitionParser parser;

        /// <summary>
        /// Filled on the first GetWindowsServices call and returned as is afterwards, so services
        /// installed or removed later are not picked up by this instance.
        /// </summary>
        private Dictionary<string, IWinService> windowsServices;
        
        private RestoreFile current;

        /// <summary>
        /// A changed service is keyed by its plain name, while a service found on only one side is
        /// keyed by its name with a "Removed:" or "Added:" prefix. Example: pre has A and B, post
        /// has A and C, and A differs; the result keys are A, Removed:B and Added:C.
        /// </summary>
        public Dictionary<string, IServiceDiff> GetDifference(Dictionary<string, IServiceBase> pre, bool permanent)
        {
            Cin.Log.Spam(Cin.LogModule.BoostProfiles, "GetDifference:");
            Dictionary<string, IServiceDiff> retVal = new Dictionary<string, IServiceDiff>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, IWinService> post = GetWindowsServices();

            // A count mismatch is only logged; the loops below still report each individual
            // difference.
            if (pre.Count != post.Count)
            {
                // that should not happen at all - still trying to deal with that very special case
                Cin.Log.Warning(Cin.LogModule.BoostProfiles, "Number of Services Changed from" + pre.Count + " to " + post.Count);
            }

            foreach (var key in pre.Keys)
            {
                if (post.Keys.Contains(key))
                {
                    // the service is still present - check the values
                    IServiceBase preService = pre[key];
                    IWinService postService = post[key];

                    // IsDifferent decides what counts as a change, and the permanent flag is
                    // passed to it unchanged.
                    if (preService.IsDifferent(postService, permanent))
                    {
                        ServiceDiff diff = new ServiceDiff();
                        diff.Name = key;
                        diff.OldStartType = preService.StartType;
                        diff.OldStatus = preService.Status;
                        diff.StartType = postService.StartType;
                        diff.Status = postService.Status;
                        retVal.Add(diff.Name, diff);
                        Cin.Log.Spam(Cin.LogModule.BoostProfiles, "Changed:" + postService);
                    }
                }
            }

            foreach (var key in pre.Keys)
            {
                if (!post.Keys.Contains(key))
                {
                    // the service has been removed
                    IServiceBase preService = pre[key];

                    ServiceDiff diff = new ServiceDiff();
                    diff.Name = "Removed:" + key;
                    diff.OldStartType = preService.StartType;
                    diff.OldStatus = preService.Status;
                    // A service that has vanished is reported as going to Disabled and Stopped.
                    diff.StartType = ServiceStartupType.Disabled;
                    diff.Status = System.ServiceProcess.ServiceControllerStatus.Stopped;
                    retVal.Add(diff.Name, diff);
                    Cin.Log.Spam(Cin.LogModule.BoostProfiles, "Removed:" + key);
                }
            }

            foreach (var key in post.Keys)
            {
                if (!pre.Keys.Contains(key))
                {
                    // the service has been added
                    IWinService postService = post[key];

                    ServiceDiff diff = new ServiceDiff();
                    diff.Name = "Added:" + key;
                    // A new service is reported as coming from Disabled and Stopped, mirroring the
                    // removed case.
                    diff.OldStartType = ServiceStartupType.Disabled;
                    diff.OldStatus = System.ServiceProcess.ServiceControllerStatus.Stopped;
                    diff.StartType = postService.StartType;
                    diff.Status = postService.Status;
                    retVal.Add(diff.Name, diff);
                    Cin.Log.Spam(Cin.LogModule.BoostProfiles, "Added:" + key);
                }
            }

            return retVal;
        }

        public ProfileManager(IServiceConfigurator config)
        {
            this.config = config;
        }

        /// <summary>
        /// Each definition string becomes a Profile bound to this manager and given the same
        /// settings object. Names are keyed case-insensitively, so two definitions whose names
        /// differ only in case make Add throw ArgumentException and stop the loading.
        /// </summary>
        public Dictionary<string, IProfile> LoadProfiles(SpeedupInterface.IDefinitionFileLoader loader, IServiceSettingsManager settings, string UILanguage)
        {
            Cin.Log.Info(Cin.LogModule.BoostProfiles, "LoadProfiles @" + ProfileDefintionSDFFile);
            Dictionary<string, IProfile> retVal = new Dictionary<string, IProfile>(StringComparer.InvariantCultureIgnoreCase);
            parser = new BoostProfileDefinitionParser(loader, settings, UILanguage);
            var profileStrings = parser.LoadProfileTable(ProfileDefintionSDFFile, ProfileDefintionCsvFile);

            foreach (var s in profileStrings)
            {
                Cin.Log.Info(Cin.LogModule.BoostProfiles, "LoadProfile: " + s);
                IProfile profile = ProfileFromDefinition(s);
                profile.Settings = settings;
            	retVal.Add(profile.Name, profile);
            }
            return retVal;
        }

        public Dictionary<string, IWinService> GetWindowsServices()
        {
            if (windowsServices == null)
            {
                Cin.Log.Info(Cin.LogModule.BoostProfiles, "GetWindowsServices...");
                windowsServices = new Dictionary<string, IWinService>(StringComparer.InvariantCultureIgnoreCase);
                // GetServices is called once, and the same array feeds both passes, so the
                // dependency pass sees exactly the services that were added to the map.
                var services = System.ServiceProcess.ServiceController.GetServices();

                foreach (var service in services)
                {
                    Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "Found " + service.ServiceName);
                    // WindowsService wraps System.ServiceProcess.ServiceController
                    windowsServices.Add(service.ServiceName, new WinService(service, config));
                }

                // Second pass: every service in a service's DependentServices (the services that
                // depend on it) is added to its Dependencies, and that service becomes the
                // dependent's ParentService. A dependent reached from several services keeps the
                // last one processed as its parent.
                foreach (var s in services)
                {
                    try { 
                    Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "updating dependencies for " + s.ServiceName);
                    try 
                    { // simple bug workaround
                        // A name missing from the map is logged and that service is skipped.
                        if (!windowsServices.ContainsKey(s.ServiceName))
                        {
                            Cin.Log.Warning(Cin.LogModule.BoostProfiles, "Expected service not found? " + s.ServiceName);
                            continue;
                        }
                        // this is easier because it uses a dictionary
                        // but it makes our WinService dependent on the actual service name
                        IWinService service = windowsServices[s.ServiceName];
                        foreach (var d in s.DependentServices)
                        {
                            try { 
                            // Dependents that are not in the map are ignored. A failure here, such
                            // as a duplicate key in Dependencies, is logged and the loop moves on
                            // to the next dependent.
                            if (windowsServices.ContainsKey(d.ServiceName))
                            {
                                Cin.Log.Verbose(Cin.LogModule.BoostProfiles, "found " + d.ServiceName);
                                var dependentService = windowsServices[d.ServiceName];
                                service.Dependencies.Add(d.ServiceName, dependentService);
                                ((IWinServiceSetter)dependentService).ParentService = service;
                            }
                        }
                        catch (Exception ex) { 
                            Cin.Log.Error(Cin.LogModule.BoostProfiles, "dependent service not found? " + d.ServiceName + " type: " + d.ServiceType + " failed: " + ex.Message);
                        }
                        }

                    }
                    catch (Exception ex)
                    {
                        Cin.Log.Error(Cin.LogModule.BoostProfiles, "service not found? " + s.ServiceName + " failed: " + ex.Message);
                    }
                    }
                    catch (Exception ex) { 
                        Cin.Log.Error(Cin.LogModule.BoostProfiles, "updating dependencies for " + s.ServiceName + " failed: " + ex.Message);
                    }
                }
                Cin.Log.Info(Cin.LogModule.BoostProfiles, "...GetWindowsServices");
            }
            return windowsServices;
        }

        /// <summary>
        /// Copies Name, StartType and Status into separate ServiceBase objects. This gives a fixed
        /// before-state that GetDifference can later compare against the live map.
        /// </summary>
        public Dictionary<string, IServiceBase> GetWindowsServicesSnapshot()
        {
            Dictionary<string, IServiceBase> retVal = new Dictionary<string, IServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var service in GetWindowsServices().Values)
            {
                ServiceBase simpleService = new ServiceBase();
                simpleService.Name = service.Name;
                simpleService.StartType = service.StartType;
                simpleService.Status = service.Status;
                retVal.Add(service.Name, simpleService);
            }
            return retVal;
        }

        /// <summary>
        /// Writes one header line, then one line per service ordered by service name through the
        /// SortedList. A duplicate Name makes Add throw ArgumentException before anything is
        /// written. Semicolons in the name, display name, description and vendor become commas, so
        /// the columns stay aligned for LoadServicesFromExportFile.
        /// </summary>
        public static void ExportServicesToFile(IEnumerable<IWinService> services, string fileName)
        {
            SortedList<string, string> lines = new SortedList<string, string>();
            lines.Add("", String.Format("{0};{1};{2};{3};{4};{5};{6}", "Name", "StartType", "Status", "DisplayName", "Description", "ImagePath", "Vendor"));
            foreach (var service in services)
            {
                lines.Add(service.Name, String.Format("{0};{1};{2};{3};{4};{5};{6}", EscapeSeparator(service.Name), service.StartType, service.Status, EscapeSeparator(service.DisplayName), EscapeSeparator(service.Description), service.ImagePath, EscapeSeparator(service.Vendor)));
            }
            File.WriteAllLines(fileName, lines.Values.ToArray(), Encoding.UTF8);
        }

        /// <summary>
        /// Reads back only the first three columns: name, start type and status. The header is
        /// recognised by its first column, and lines with fewer than three fields are ignored. Any
        /// exception, such as a missing file, unknown enum text or a duplicate name, ends parsing
        /// silently and returns whatever was read up to that point.
        /// </summary>
        public static Dictionary<string, IServiceBase> LoadServicesFromExportFile(string fileName)
        {
            Dictionary<string, IServiceBase> retVal = new Dictionary<string, IServiceBase>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                var lines = File.ReadAllLines(fileName);
                foreach (var line in lines)
                {
                    ServiceBase service = new ServiceBase();
                    var sl = line.Split(';');
                    if (sl.Length > 2 && sl[0] != "Name")
                    {
                        service.Name = sl[0];
                        // Enum.Parse expects the enum names as ExportServicesToFile writes them,
                        // for example Disabled or Running.
                        service.StartType = (ServiceStartupType)Enum.Parse(typeof(ServiceStartupType), sl[1]);
                        service.Status = (System.ServiceProcess.ServiceControllerStatus)Enum.Parse(typeof(System.ServiceProcess.ServiceControllerStatus), sl[2]);
                        retVal.Add(service.Name, service);
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        Profile ProfileFromDefinition(string profileString)
        {
            var retVal = new Profile(this, profileString);
            return retVal;
        }

        /// <summary>
        /// Created on first access and reused afterwards, so every caller shares one RestoreFile
        /// bound to this manager.
        /// </summary>
        public IActiveProfile CurrentProfile
        {
            get
            {
                if (current == null)
                    current = new RestoreFile(this);
                return current;
            }
        }

        /// <summary>
        /// Example: "a;b" becomes "a,b".
        /// </summary>
        private static string EscapeSeparator(string s)
        {
            return s.Replace(';', ',');
        }
    }
}
