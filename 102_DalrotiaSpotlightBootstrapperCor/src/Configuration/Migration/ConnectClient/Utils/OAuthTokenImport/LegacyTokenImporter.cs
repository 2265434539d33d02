/*
 * Copies a legacy OAuth token into the ConnectServices registry key once per machine, guarded by a
 * boolean completion flag stored under the same key. RunImport checks the flag, serializes the
 * loaded token container to JSON, writes it to a protected key and then sets the flag.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    [ExportEx(typeof(ILegacyTokenImporter))]
    public class LegacyTokenImporter : ILegacyTokenImporter
    {
        private const string ConnectServicesKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security\ConnectServices";
        private const  string LegacyTokenImportCompletedValueName = "IsLegacyTokenImportCompleted";
        private const string AuthTokenValueName = "AuthToken";

        private readonly ILegacyTokenLoader _legacyTokenLoader;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IRegistry _registry;

        public LegacyTokenImporter(
           ILegacyTokenLoader legacyTokenLoader, 
            IJsonSerializer jsonSerializer, 
            IRegistry registry)
        {
            _legacyTokenLoader = legacyTokenLoader;
            _jsonSerializer = jsonSerializer;
            _registry = registry;
        }

        public void RunImport()
        {
            if (IsImportCompleted)
            {
                return;
            }
            // The flag is written after SetToken even when SetToken returned early because of a
            // missing token or null JSON, so a run with nothing to import still counts as
            // completed and is not repeated.
            SetToken(_legacyTokenLoader.GetLegacyToken());
            MarkImportCompleted();
        }

        /// <summary>
        /// Read passes false as the default value, so an unset flag means the import has not run
        /// yet.
        /// </summary>
        private bool IsImportCompleted => 
            _registry.Read(ConnectServicesKeyName, LegacyTokenImportCompletedValueName, false, RegistryView.Default);

        private void SetToken(OAuthTokenContainer container)
        {
            if ( container?.Token == null)
            {
                return;
            }
            string serializedToken = _jsonSerializer.SerializeObject(container);
            if ( serializedToken == null)
            {
                return;
            }
            // An existing key has protection applied to it; otherwise the key is created already
            // protected, so the token is always written after one of the two steps.
            if(_registry.Exists(ConnectServicesKeyName, RegistryView.Default))
            {
                _registry.ProtectKey(ConnectServicesKeyName, RegistryView.Default);
            }
            else
            {
                _registry.CreateProtectedKey(ConnectServicesKeyName, RegistryView.Default);
            }

            _registry.Write(ConnectServicesKeyName, 
                AuthTokenValueName, 
                serializedToken,
                RegistryView.Default);
        }

        private void MarkImportCompleted()
        {
            _registry.Write(ConnectServicesKeyName,
                LegacyTokenImportCompletedValueName, 
                true,
                RegistryView.Default);
        }
    }
}
