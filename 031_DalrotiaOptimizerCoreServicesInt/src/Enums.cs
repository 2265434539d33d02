namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// NotDefined is 0, so an unset result reads as NotDefined rather than OK.
    /// </summary>
    public enum NotificationResult
    {
        NotDefined = 0,
        OK,
        TimedOut
    }

    /// <summary>
    /// Property keys attached to analytics events. None is 0.
    /// </summary>
    public enum MixpanelEventKey
    {
        None = 0,
        Section,
        Source,
        Target,
        Product,
        Reason,
        Data
    }

    /// <summary>
    /// Event names are numbered implicitly from 0.
    /// </summary>
    public enum MixpanelEventName
    {
        ShowScreen,
        ButtonClick,
        AppOpened,
        ErrorReport,
        ShowAdvertisment,
        AdvertismentClick,
        General,
        ActiveProduct
    }
}
