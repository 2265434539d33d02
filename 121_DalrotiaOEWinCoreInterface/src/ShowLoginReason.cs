/*
 * Lists reasons for showing login: failed connection or user request.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public enum ShowLoginReason
    {
        CouldNotConnect,
        RequestedByUser
    }
}
