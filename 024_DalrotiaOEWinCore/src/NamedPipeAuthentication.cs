/*
 * Declares token-based named-pipe authentication whose only two outcomes are Succeeded or
 * InvalidToken.
 */
namespace Dalrotia.OE.WinCore
{
    public enum NamedPipeAuthenticationResult
    {
        InvalidToken,
        Succeeded
    }

    public interface INamedPipeAuthenticationService
    {
        NamedPipeAuthenticationResult AuthenticateNamedPipe(NamedPipeAuthenticationToken namedPipeAuthenticationToken);
    }
}
