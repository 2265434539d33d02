/*
 * Client settings contract that adds a disconnect call to the shared base.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface ISettingsServiceClient : ISettingsServiceBase
    {
        DefaultResponse Disconnect();
    }
}
