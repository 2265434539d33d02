/*
 * Receives updated profile data through a single method.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IProfileInfo
    {
        void UpdateProfileInfo(WinCore.Interface.ProfileInfoData profileInfoData);
    }
}
