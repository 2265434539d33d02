namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Members take implicit values 0, 1 and 2, so reordering them changes their numbers.
    /// </summary>
    public enum InstallActionType
    {
        DeployRequest,
        MarketingCard,
        Multiple,
        // Members the service host (061) uses that the enum lacked.
        Extension, Undefined
    }
}
