/*
 * Declares checks for choosing a compatible browser, validating a Firefox version string, and
 * launching a browser through a symlink.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IAbsCompatibleBrowserChecker
    {
        Browser GetCompatibleBrowser();

        bool CheckFirefoxVersionCompatible(string firefoxVersion);

        int RunBrowserWithSymlink(Browser browser, string symLink);
    }
}
