/*
 * Contract to load and save one identifier string per user, keyed by the user's SID.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface ISoftAuthenticationIdStorage
    {
        string Load(string userSid);

        bool Save(string userSid, string softAuthenticationId, AlreadyExistsBehavior alreadyExistsBehavior);
    }
}
