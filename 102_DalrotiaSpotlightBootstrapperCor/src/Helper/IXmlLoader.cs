/*
 * Tries to load an XML document from a file path.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System.Xml.Linq;

    public interface IXmlLoader
    {
        XDocument TryLoad(string path);
    }
}
