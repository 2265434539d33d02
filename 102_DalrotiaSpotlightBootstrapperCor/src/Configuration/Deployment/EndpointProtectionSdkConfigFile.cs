/*
 * Writes the JSON configuration for the endpoint protection SDK to a fixed file beside the
 * executing assembly. Generate builds an EpConfigData from IEnvironment paths, serializes it with
 * the injected serializer and writes it under a lock. GetPath only returns the path and never
 * creates the file. The data lists a quarantine folder, trusted processes, protected folders and
 * protected registry keys for the product. It adds the Fallback Updater's entries only when that
 * executable exists on disk at the time Generate runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IEndpointProtectionSdkConfigFile))]
    public class EndpointProtectionSdkConfigFile : IEndpointProtectionSdkConfigFile
    {
        private readonly IFileSystemUtils _fileSystem;
        private readonly IEnvironment _environment;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly ILogger _logger = LoggerFactory.GetLogger<EndpointProtectionSdkConfigFile>();
        /// <summary>
        /// Guards Generate so that two calls on the same instance never write the file at the same
        /// time.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Computed once per instance from the assembly location, so GetPath and Generate always
        /// refer to the same file.
        /// </summary>
        private readonly string _configFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EndpointProtectionConfiguration.json");

        public EndpointProtectionSdkConfigFile(IFileSystemUtils fileSystem, IEnvironment environment, IJsonSerializer jsonSerializer)
        {
            _fileSystem = fileSystem;
            _environment = environment;
            _jsonSerializer = jsonSerializer;
        }

        public void Generate()
        {
            lock (_locker)
            {
                _logger.Debug("Creating EPP configuration");
                // Each call rebuilds the data from scratch and overwrites the whole file, so the
                // file reflects the disk state at the latest call.
                _fileSystem.WriteAllText(_configFilePath, _jsonSerializer.SerializeObject(GetConfigJson()));
            }
        }

        public string GetPath()
        {
            return _configFilePath;
        }

        private EpConfigData GetConfigJson()
        {
            // Backslashes are kept as they are when the paths are combined and serialized; the
            // serializer escapes them in the JSON text.
            var appDataPath = _environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var programFilesPath = _environment.ProgramFilesPath;
            // On a 64-bit OS the product's SOFTWARE key is listed under WOW6432Node. On 32-bit the
            // suffix is empty and the key sits directly under SOFTWARE.
            var wow6432Node = _environment.Is64BitOperatingSystem ? "\\WOW6432Node" : string.Empty;
            _logger.Debug("Adding Spotlight to EPP configuration");
            var configData = new EpConfigData
            {
                QuarantineSourcePath= Path.Combine(appDataPath, "Dalrotia\\Antivirus\\INFECTED"),
                TrustedProcesses = new List<string>
                {
                    Path.Combine(programFilesPath, "Dalrotia\\Security\\Dalrotia.Spotlight.Service.exe"),
                    Path.Combine(programFilesPath, "Dalrotia\\Security\\Dalrotia.Spotlight.Common.Updater.exe"),
                    Path.Combine(appDataPath, "Dalrotia\\Security\\Update")
                },
                ProtectedFolders = new List<string>
                {
                    Path.Combine(programFilesPath, "Dalrotia\\Security"),
                    Path.Combine(appDataPath, "Dalrotia\\Security\\Update")
                },
                ProtectedRegistryKeys = new List<string>
                {
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\DalrotiaSecurity",
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\DalrotiaSecurityUpdater",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE" + wow6432Node + @"\Dalrotia\Security",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Dalrotia.Security"
                }
            };

            // Without the Fallback Updater executable, the base data is returned with three
            // trusted processes, two protected folders and four registry keys.
            if(!IsFallbackUpdaterInstalled())
            {
                return configData;
            }

            _logger.Debug("Adding Fallback Updater to EPP configuration");
            // Appends one entry to each list: the Fallback Updater's executable, its install
            // folder and its service key.
            configData.TrustedProcesses.Add(Path.Combine(programFilesPath, "Dalrotia\\Fallback Updater\\Dalrotia.Spotlight.FallbackUpdater.exe"));
            configData.ProtectedFolders.Add(Path.Combine(programFilesPath, "Dalrotia\\Fallback Updater"));
            configData.ProtectedRegistryKeys.Add(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\DalrotiaFallbackUpdater");

            return configData;
        }

        private bool IsFallbackUpdaterInstalled()
        {
            // Checks the raw ProgramFilesPath, the same form used in the config
            // values.
            return _fileSystem.FileExists(Path.Combine(_environment.ProgramFilesPath, "Dalrotia\\Fallback Updater\\Dalrotia.Spotlight.FallbackUpdater.exe"));
        }

        /// <summary>
        /// Serialization shape of the config file; each property is marked as a data member.
        /// </summary>
        [DataContract]
        internal class EpConfigData
        {
            [DataMember]
            public string QuarantineSourcePath { get; set; }

            [DataMember]
            public List<string> TrustedProcesses { get; set; }

            [DataMember]
            public List<string> ProtectedFolders { get; set; }

            [DataMember]
            public List<string> ProtectedRegistryKeys { get; set; }
        }
    }
}
