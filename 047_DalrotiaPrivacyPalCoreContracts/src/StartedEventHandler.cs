namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Handler signature for started notifications, carrying only the sender.
    /// </summary>
    public delegate void StartedEventHandler(object sender);
}
