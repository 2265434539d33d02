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
        ActiveProduct
    }
}
