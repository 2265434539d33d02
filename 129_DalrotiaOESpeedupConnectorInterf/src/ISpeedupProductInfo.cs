/*
 * Exposes a speedup product's control center path as a read-only string.
 */
namespace Dalrotia.OE.SpeedupConnector.Interface
{
    public interface ISpeedupProductInfo
    {
        string ControlCenterPath { get; }
    }
}
