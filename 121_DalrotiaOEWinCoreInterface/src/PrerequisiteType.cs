namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses


    #endregion

    /// <summary>
    ///  Represents a Prerequistie item and the values
    /// </summary>
    public enum PrerequisiteType
    {
        /// <summary>
        /// Value 0, so a default-initialised prerequisite is Unknown and must be skipped.
        /// </summary>
        Unknown, // Only for internal purposes (shouldn't be processed in WTS PP)
        DotNet, // Implemented in WTS PP
        OsType, // Implemented in WTS PP
        OsVersion, // Implemented in WTS PP
        Browser, // Implemented in WTS PP
        DefaultBrowser, // Implemented in Applink
        AppNotInstalled, // Implemented in Applink
        Application,
        AllServiceModelsOfType,
        // The names 061's PrerequisiteChecker asks with: the browser prerequisite (one of its browsers installed) and
        // the default browser one.
        BrowserDefault = DefaultBrowser,
        BrowserInstalled = Browser,
    }
}
