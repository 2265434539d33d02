/*
 * Declares a contract for saving a user ID under a SID string and loading it back.
 */
namespace Dalrotia.OE.Communicator
{
    public interface IUserIdStorage
    {
        void SaveUserId(string userSid, string userId);

        string LoadUserId(string userSid);
    }
}
