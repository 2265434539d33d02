/*
 * Loads the connect client AV data and OE settings as XML documents, and can delete the AV data
 * settings.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System.Xml.Linq;

    public interface IConnectClientSettingsHelper
    {
        void DeleteAvDataSettings();

        XDocument LoadAvDataSettings();

        XDocument LoadOeSettings();
    }
}
