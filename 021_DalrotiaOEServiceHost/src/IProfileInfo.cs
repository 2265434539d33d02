/*
 * Applies profile info data to the user identified by a SID.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IProfileInfo
    {
        void UpdateProfileInfo(string userSid, ProfileInfoData profileInfoData);
    }
}
