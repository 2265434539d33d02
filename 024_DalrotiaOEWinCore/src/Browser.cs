namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Browsers the product can detect; NoBrowser stands for the absence of any browser.
    /// </summary>
    public enum Browser
    {
        NoBrowser,
        Chrome,
        Firefox,
        InternetExplorer
    }
}
