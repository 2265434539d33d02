/*
 * Declares four string-returning lookups in pairs: one form for the current user, one taking a
 * userSid argument.
 */
namespace Dalrotia.OE.WinCore.Utility
{
    public interface IShellAssociationHanlder
    {
        string GetShellHttpOpenCommandForCurrentUser();
        string GetShellHttpOpenCommand(string userSid);
        string GetShellOpenCommandForCurrentUser(string extension);
        string GetShellOpenCommand(string extension, string userSid);
    }
}
