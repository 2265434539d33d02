namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Property keys attached to analytics events. None is the zero default.
    /// </summary>
    public enum MixpanelEventKey
    {
        None,
        Section,
        Source,
        Target,
        Product,
        Reason,

        // Members the code uses that the enum lacked
        Unknown,
        POPUP_TYPE
    }
}
