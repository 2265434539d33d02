// The interface AbsCompatibleBrowser is declared with (first commit lacks it).
namespace Dalrotia.OE.BrowserExtensionConnector
{
    /// <summary>Finds the browser the ABS extension can run in.</summary>
    public interface IAbsCompatibleBrowser
    {
    }
}
