/*
 * Empty message whose type alone signals that the device is in good shape.
 */
namespace Dalrotia.SystemSpeedup.UI.Common.Messaging
{
    public class DeviceInGoodShapeMessage
    {

    }
    
}
