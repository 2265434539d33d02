using Dalrotia.OE.WinCore.Interface;
namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Behavior which reacts on device state.
    /// </summary>
    public interface IDeviceStatusChangeBehavior
    {
        /// <summary>
        /// Called when device status changes.
        /// </summary>
        /// <param name="deviceStatus">New device status</param>
        /// <returns>True if behavior should be removed.</returns>
        bool HandleDeviceStatusChange(string messageId, DeviceStatus deviceStatus, Session session);
    }
}
