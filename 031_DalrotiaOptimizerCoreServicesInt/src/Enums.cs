namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// NotDefined is 0, so an unset result reads as NotDefined rather than OK.
    /// </summary>
    public enum NotificationResult
    {
        NotDefined = 0,
        OK,
        TimedOut,
        Success = OK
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
        Data,
        // Members the code uses.
        Value,
        Context,
        Empty,
        Group,
        CustomerValue,
        // Further names the UI uses.
        EventData, EventValue, Href, Interaction, Page,
        // Further names the UI uses.
        Action,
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
        ActiveProduct,
        // Members the code uses.
        Statistics,
        AdvertismentShow,
        SendCustomerValue,
        // Further names the UI uses.
        // The UI's general and click events (the SystemSpeedup UI sends the same events as General and ButtonClick).
        Advertisement = AdvertismentShow, AdvertisementClicked = AdvertismentClick, AppEvent = General, Interaction = ButtonClick,
    }
}
