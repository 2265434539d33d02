/*
 * Takes a request message string and returns a string result.
 */
namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public interface IAdminMessenger
    {
        string ExecuteRequest(string message);
    }
}
