/*
 * Holds the view of the services installed on the system and the profiles built on it.
 * LoadProfiles parses the boost profile table into Profile objects. GetWindowsServices builds,
 * once, a case-insensitive map of every installed service with parent and dependent links, which
 * Profile.Activate uses to apply settings. GetWindowsServicesSnapshot and GetDifference record
 * start type and status before a change and report what differs after it. Static helpers write a
 * service list to a semicolon-separated file and read such a file back as plain service states.
 */
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    public class ProfileManager : IProfileManager
    {
        private const String ProfileDefintionSDFFile = @"sdf\BoostProfiles.sdf";
        private const String ProfileDefintionCsvFile = "BoostProfiles.csv";

        IServiceConfigurator config;
        BoostProfileDefinitionParser parser;

        /// <summary>
        /// Map of all existing services on the OS. Use this base to query and change services
        /// Name->Service
        /// </summary>
        Dictionary<String, IWinService> windowsServices = null;
        RestoreFile current;


        /// <summary>
        /// Compares a prior state map with the current service map in three passes and returns one
        /// IServiceDiff per difference. Services present in both are reported under their own name
        /// when IsDifferent, given the permanent flag, says they differ. Services only in pre are
        /// keyed "Removed:" plus the name, with a new state of Disabled and Stopped. Services only
        /// in the current map are keyed "Added:" plus the name, with an old state of Disabled and
        /// Stopped. The prefixes keep the three groups from colliding as keys in the result.
        /// </summary>
        public Dictionary<string, IServiceDiff> GetDifference( Dictionary<string, IServiceBase> pre, bool permanent )
        {
            Log.Spam( LogModule.LogModuleServices, "GetDifference:" );

            var res = new Dictionary<string, IServiceDiff>( StringComparer.InvariantCultureIgnoreCase );
            var after = GetWindowsServices(); //now

            if ( pre.Count != after.Count )
                Log.Warning( LogModule.LogModuleServices, "Number of Services Changed from" + pre.Count + " to " + after.Count );
            foreach ( string key in pre.Keys )
            {
                if ( after.Keys.Contains( key ) )
                {
                    IServiceBase a = pre[key];
                    IWinService b = after[key];
                    if ( a.IsDifferent( b, permanent ) )
                    {
                        ServiceDiff sd = new ServiceDiff();
                        sd.Name = key;
                        sd.OldStartType = a.StartType;
                        sd.OldStatus = a.Status;
                        sd.StartType = b.StartType;
                        sd.Status = b.Status;
                        res.Add( sd.Name, sd as IServiceDiff );
                        Log.Spam( LogModule.LogModuleServices, "Changed:" + b );
                    }
                }
            }

            foreach ( String key in pre.Keys )
            {
                if ( !after.Keys.Contains( key ) )
                {
                    IServiceBase pre_svc = pre[key];

                    ServiceDiff sd = new ServiceDiff();
                    sd.Name = "Removed:" + key;
                    sd.OldStartType = pre_svc.StartType;
                    sd.OldStatus = pre_svc.Status;
                    sd.StartType = ServiceStartupType.Disabled;
                    sd.Status = ServiceControllerStatus.Stopped;
                    res.Add( sd.Name, sd as IServiceDiff );
                    Log.Spam( LogModule.LogModuleServices, "Removed:" + key );
                }
            }

            foreach ( String key in after.Keys )
            {
                if ( !pre.Keys.Contains( key ) )
                {
                    var post_svc = after[key];

                    ServiceDiff sd = new ServiceDiff();
                    sd.Name = "Added:" + key;
                    sd.OldStartType = ServiceStartupType.Disabled;
                    sd.OldStatus = ServiceControllerStatus.Stopped;
                    sd.StartType = post_svc.StartType;
                    sd.Status = post_svc.Status;
                    res.Add( sd.Name, sd as IServiceDiff );
                    Log.Spam( LogModule.LogModuleServices, "Added:" + key );
                }
            }

            return res;
        }


        public ProfileManager( IServiceConfigurator config )
        {
            this.config = config;
        }


        /// <summary>
        /// Creates a new parser on each call, which also replaces settings.ServiceRegValues, and
        /// then builds one Profile per profile line. Settings is assigned before the profile is
        /// stored, so every returned profile can answer CanStopService. Two profile names that
        /// differ only in case make Add throw.
        /// </summary>
        public Dictionary<string, IProfile> LoadProfiles( IServiceSettingsManager settings, string UILanguage )
        {
            Log.Info( LogModule.LogModuleServices, "LoadProfiles @" + ProfileDefintionSDFFile );

            var profileTable = new Dictionary<string, IProfile>( StringComparer.InvariantCultureIgnoreCase );

            parser = new BoostProfileDefinitionParser( settings, UILanguage );
            foreach ( String str in parser.LoadProfileTable( ProfileDefintionSDFFile, ProfileDefintionCsvFile ) )
            {
                Log.Info( LogModule.LogModuleServices, "LoadProfile: " + str );
                IProfile profile = ProfileFromDefinition( str );
                profile.Settings = settings;
                profileTable.Add( profile.Name, profile );
            }
            return profileTable;
        }

        /// <summary>
        /// Builds the service map on the first call and returns the same dictionary on every later
        /// call. Two passes are needed: all services are added first, so the second pass can look
        /// up each service's dependents by name. Each dependent found is added to its parent's
        /// Dependencies and has ParentService set to that parent; when a service has several
        /// parents, the last one processed wins. Failures while linking are logged and the
        /// remaining services are still processed.
        /// </summary>
        public Dictionary<String, IWinService> GetWindowsServices()
        {
            if ( windowsServices == null )
            {
                Log.Info( LogModule.LogModuleServices, "GetWindowsServices..." );

                windowsServices = new Dictionary<string, IWinService>( StringComparer.InvariantCultureIgnoreCase );
                ServiceController[] controllers = ServiceController.GetServices();
                foreach ( ServiceController service in controllers )
                {
                    Log.Verbose( LogModule.LogModuleServices, "Found " + service.ServiceName );
                    windowsServices.Add( service.ServiceName, new WinService( service, config ) );
                }

                //fill up the dependencies
                foreach ( ServiceController service in controllers )
                {
                    try
                    {
                        Log.Verbose( LogModule.LogModuleServices, "updating dependencies for " + service.ServiceName );
                        try
                        {
                            if ( !windowsServices.ContainsKey( service.ServiceName ) )
                            {
                                Log.Warning( LogModule.LogModuleServices, "Expected service not found? " + service.ServiceName );
                                continue;
                            }
                            var winService = windowsServices[service.ServiceName];
                            foreach ( var dependent in service.DependentServices )
                            {
                                try
                                {
                                    if ( windowsServices.ContainsKey( dependent.ServiceName ) )
                                    {
                                        Log.Verbose( LogModule.LogModuleServices, "found " + dependent.ServiceName );
                                        var dependentService = windowsServices[dependent.ServiceName];
                                        winService.Dependencies.Add( dependent.ServiceName, dependentService );
                                        ( (IWinServiceSetter)dependentService ).ParentService = winService;
                                    }
                                }
                                catch ( Exception ex )
                                {
                                    Log.Error( LogModule.LogModuleServices, "dependent service not found? " + dependent.ServiceName + " type: " + dependent.ServiceType + " failed: " + ex.Message );
                                }

                            }
                        }
                        catch ( Exception ex )
                        {
                            Log.Error( LogModule.LogModuleServices, "service not found? " + service.ServiceName + " failed: " + ex.Message );
                        }
                    }
                    catch ( Exception ex )
                    {
                        Log.Error( LogModule.LogModuleServices, "updating dependencies for " + service.ServiceName + " failed: " + ex.Message );
                    }
                }
                Log.Info( LogModule.LogModuleServices, "...GetWindowsServices" );
            }

            return windowsServices;
        }

        /// <summary>
        /// Copies each service's name, start type and status into a new ServiceBase, so the
        /// snapshot keeps the values read at this moment even after the live services change.
        /// </summary>
        public Dictionary<String, IServiceBase> GetWindowsServicesSnapshot()
        {
            Dictionary<String, IServiceBase> res = new Dictionary<string, IServiceBase>( StringComparer.InvariantCultureIgnoreCase );
            //for each windows service, get their current status and start type -> and store that snapshot
           
            foreach ( var updatedService in GetWindowsServices().Values )
            {
                ServiceBase sb = new ServiceBase();
                sb.Name = updatedService.Name;
                sb.StartType = updatedService.StartType;
                sb.Status = updatedService.Status;
                res.Add( updatedService.Name, sb );
            }
            return res;
        }

        /// <summary>
        /// Creates the RestoreFile on first access and returns the same instance afterwards.
        /// </summary>
        public IActiveProfile CurrentProfile
        {
            get
            {
                if ( current == null )
                    current = new RestoreFile( this );
                return current;
            }
        }

        /// <summary>
        /// Writes a header and one line per service, each with seven semicolon-separated fields, in
        /// UTF-8. The lines sit in a SortedList keyed by service name, so output is ordered by name
        /// and the header, under the empty key, comes first. Semicolons inside the name, display
        /// name, description and vendor become commas so those fields cannot add a column. A
        /// duplicate service name throws from Add before anything is written; write errors are only
        /// logged.
        /// </summary>
        public static void ExportServicesToFile( IEnumerable<IWinService> services, string fileName )
        {
            SortedList<string, string> lines = new SortedList<string, string>();
            lines.Add( "", String.Format( "{0};{1};{2};{3};{4};{5};{6}", "Name", "StartType", "Status", "DisplayName", "Description", "ImagePath", "Vendor" ) );

            foreach (IWinService s in services)
            {
                lines.Add( s.Name, String.Format( "{0};{1};{2};{3};{4};{5};{6}",
                        EscapeSeparator( s.Name ),
                        s.StartType,
                        s.Status,
                        EscapeSeparator( s.DisplayName ),
                        EscapeSeparator( s.Description ),
                        s.ImagePath,
                        EscapeSeparator( s.Vendor ) ) );
            }
            try
            {
                System.IO.File.WriteAllLines( fileName, lines.Values.ToArray(), Encoding.UTF8 );
            }
            catch ( Exception ex )
            {
                Log.Error( LogModule.LogModuleServices, "Cannot export services to file: " + ex.Message );
            }
        }

        /// <summary>
        /// Reads a file in the ExportServicesToFile layout back into name-keyed states, using only
        /// the first three fields. Lines with fewer than three fields and the header line are
        /// skipped, and StartType and Status are parsed from the enum names the export wrote. Any
        /// exception, such as a missing file, an unknown enum name or a repeated service name,
        /// stops reading, and the entries parsed so far are returned.
        /// </summary>
        public static Dictionary<string, IServiceBase> LoadServicesFromExportFile( string fileName )
        {
            Dictionary<string, IServiceBase> res = new Dictionary<string, IServiceBase>( StringComparer.InvariantCultureIgnoreCase );
            try
            {
                var lines = System.IO.File.ReadAllLines( fileName );
                foreach ( var line in lines )
                {
                    ServiceBase sb = new ServiceBase();
                    var parts = line.Split( ';' );
                    if ( parts.Length <= 2 ) //skip - empty line
                        continue;
                    if ( parts[0] == "Name" )
                        continue; //description
                    sb.Name = parts[0];
                    sb.StartType = (ServiceStartupType)Enum.Parse( typeof( ServiceStartupType ), parts[1] );
                    sb.Status = (ServiceControllerStatus)Enum.Parse( typeof( ServiceControllerStatus ), parts[2] );
                    res.Add( sb.Name, sb );
                }
            }
            catch ( Exception ex )
            {
            }
            return res;
        }

        private Profile ProfileFromDefinition( string profileString )
        {
            return new Profile( this, profileString );
        }

        private static String EscapeSeparator( String s )
        {
            return s.Replace( ';', ',' );
        }
    }
}
