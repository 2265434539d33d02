namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Browsers the product can detect; NoBrowser stands for the absence of any browser.
    /// </summary>
    public enum Browser
    {
        NoBrowser,
        Chrome,
        Firefox,
        InternetExplorer,
        // The upper-case names AbsCompatibleBrowserChecker uses.
        NONE = NoBrowser,
        CHROME = Chrome,
        FIREFOX = Firefox,
        // The names of the older connectors (017).
        GoogleChrome = Chrome,
        GOOGLECHROME = Chrome,
        MozillaFirefox = Firefox,
        MOZILLAFIREFOX = Firefox
    }
}
