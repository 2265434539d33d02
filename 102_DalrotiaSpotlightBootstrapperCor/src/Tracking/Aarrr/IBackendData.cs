namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    /// <summary>
    /// User, device and license values from the backend, with an IsEmpty flag alongside them.
    /// </summary>
    internal interface IBackendData
    {
        bool IsEmpty { get; }

        string UserId { get; }

        string DeviceId { get; }

        string LicenseType { get; }
    }
}
