// The interface DropboxProductInfo implements and the MiniGui (020) takes (first commit lacks it).
namespace Dalrotia.OE.DropboxConnector.Interface
{
    public interface IDropboxProductInfo
    {
        bool IsInstalledForUser(string userSid);

        string GetVersion(string userSid);

        bool GetDropboxExePath(string userSid, out string dropboxExePath);
    }
}
