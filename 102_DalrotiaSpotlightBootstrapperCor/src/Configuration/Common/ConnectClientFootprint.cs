/*
 * Writes and erases a set of registry values that make a launcher appear installed. Apply spreads
 * the values over three stores. Single named values go through the common and security registry
 * wrappers, and raw IRegistry writes go to the launcher key and to the X-AVCSD launcher key under
 * HKLM\SOFTWARE. Remove undoes each Apply write. It deletes the two named values directly and
 * removes the raw entries by deleting their whole parent keys. The class holds only its injected
 * dependencies, so nothing ties an Apply call to a later Remove.
 */
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Common
{
    [ExportEx( typeof( IConnectClientFootprint ) )]
    public class ConnectClientFootprint : IConnectClientFootprint
    {
        private readonly IRegistry _registry;
        private readonly IEnvironment _environment;
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;
        private readonly ILogger _logger;
        private const string LauncherVersionKeyName = "launcherVersion";
        private const string ExternalNamedPipeKeyName = "ExternalNamedPipe";
        private const string HKLMSoftwareRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE";
        /// <summary>
        /// Apply writes under this full path, while Remove deletes the same key as the
        /// Dalrotia\Launcher subkey of HKLMSoftwareRegKey, so the two spellings must stay in step.
        /// </summary>
        private const string LauncherRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Dalrotia\\Launcher";

        public ConnectClientFootprint(
          IRegistry registry,
          IEnvironment environment,
          IDalrotiaSecurityRegistry dalrotiaSecurityRegistry,
          ICommonDalrotiaRegistry commonDalrotiaRegistry,
          ILogger<ConnectClientFootprint> logger )
        {
            this._registry = registry;
            this._environment = environment;
            this._dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
            this._commonDalrotiaRegistry = commonDalrotiaRegistry;
            this._logger = logger;
        }

        public void Apply()
        {
            this._logger.Info( "Disabling AV forced migration and setting Dalrotia Security registry scheme" );
            this._commonDalrotiaRegistry.Write( LauncherVersionKeyName, "1.3.0.0" );
            this._registry.Write( LauncherRegKey, "AcpNamedPipeName", "Dalrotia.Launcher.AcpNamedPipe" );
            // Builds the install path from ProgramFilesPath, for example
            // "<ProgramFiles>\Dalrotia\Security".
            this._registry.Write( LauncherRegKey, "InstallationPath", Path.Combine( this._environment.ProgramFilesPath, "Dalrotia\\Security" ) );
            // Both values hold the same security path, written relative to the hive rather than as
            // a full HKEY path.
            this._registry.Write( "HKEY_LOCAL_MACHINE\\SOFTWARE\\X-AVCSD\\Launcher", "Dalrotia", "Software\\Dalrotia\\Security" );
            this._registry.Write( "HKEY_LOCAL_MACHINE\\SOFTWARE\\X-AVCSD\\Launcher", "MasterKey", "Software\\Dalrotia\\Security" );
            this._dalrotiaSecurityRegistry.Write( ExternalNamedPipeKeyName, "Dalrotia.ExternalCommunicationTaskPipe" );
        }

        public void Remove()
        {
            this._dalrotiaSecurityRegistry.Delete( ExternalNamedPipeKeyName );
            this._commonDalrotiaRegistry.Delete( LauncherVersionKeyName );
            this._registry.DeleteKey( HKLMSoftwareRegKey, "Dalrotia\\Launcher" );
            // This removes the whole X-AVCSD key, not just the Launcher subkey Apply wrote, so any
            // other values under it go too.
            this._registry.DeleteKey( HKLMSoftwareRegKey, "X-AVCSD" );
        }
    }
}
