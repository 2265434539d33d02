namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Analytics event names. Their values follow declaration order.
    /// </summary>
    public enum MixpanelEventName
    {
        ShowScreen,
        ButtonClick,
        AppOpened,
        ErrorReport,
        General,
        ActiveProduct,
        // Members the code uses that the enum lacked
        ErrorReporting = ErrorReport, // the names the host's map uses
        ScreenView = ShowScreen,
        Click = ButtonClick // the name the client uses
    }
}
