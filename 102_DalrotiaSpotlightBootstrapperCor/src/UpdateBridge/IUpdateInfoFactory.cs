/*
 * Builds UpdateInfo from a typed REST response.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge
{
    using Helper.Rest;

    public interface IUpdateInfoFactory
    {
        UpdateInfo Create(RestResponse<UpdateBridgeResponse> response);
    }
}
