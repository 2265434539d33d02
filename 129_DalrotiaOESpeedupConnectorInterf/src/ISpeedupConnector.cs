// The interface SpeedupConnector is exported as (first commit lacks it).
namespace Dalrotia.OE.SpeedupConnector.Interface
{
    /// <summary>The Speedup product's status connector.</summary>
    public interface ISpeedupConnector
    {
    }
}
