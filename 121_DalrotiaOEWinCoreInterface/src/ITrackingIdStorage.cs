/*
 * Storage contract keyed by user SID for two values, a tracking ID and a soft authentication ID,
 * each of which can be loaded and written.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface ITrackingIdStorage
    {
        string LoadTrackingId(string userSid);
        bool UpdateTrackingId(string userSid);
        string LoadSoftAuthenticationId(string userSid);
        bool StoreSoftAuthenticationId(string userSid, string softAuthenticationId, AlreadyExistsBehavior alreadyExistsBehavior);

    }
}
