/*
 * Reads the bundle id from the Oe settings document: the value attribute of the first child of an
 * appSettings element whose key attribute equals BundleId.
 */
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;
using System.Xml.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.BundleIdImport
{
    // The Oe settings are read by the helper of Core.Helper (the Utils helper has no LoadOeSettings).
    using IConnectClientSettingsHelper = Dalrotia.Spotlight.Bootstrapper.Core.Helper.IConnectClientSettingsHelper;

    [ExportEx(typeof(ILegacyBundleIdLoader))]
    public class LegacyBundleIdLoader : ILegacyBundleIdLoader
    {
        private readonly IConnectClientSettingsHelper _connectClientSettingsHelper;

        public LegacyBundleIdLoader(IConnectClientSettingsHelper connectClientSettingsHelper)
        {
            _connectClientSettingsHelper = connectClientSettingsHelper;
        }

        public string GetLegacyBundleId()
        {
            return ExtractBundleId(_connectClientSettingsHelper.LoadOeSettings());
        }

        private static string ExtractBundleId(XDocument settings)
        {
            if (settings == null)
            {
                return null;
            }

            // Children of every appSettings element are searched in document order, and names
            // match case-sensitively. Example: <appSettings><add key="BundleId"
            // value="abc"/></appSettings> gives "abc". A missing document, entry or value
            // attribute gives null.
            var child = settings.Descendants("appSettings")
                .Elements()
                .FirstOrDefault(element => element.Attribute("key")?.Value == "BundleId");

            return child?.Attribute("value")?.Value;
        }
    }
}
