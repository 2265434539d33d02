/*
 * Lists the possible results of an authentication attempt, from success through credential, token,
 * network and server failures.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// UnknownResult is 0 and Success is 2, so check for Success by name, never by zero. Values run
    /// in declaration order, with Timeout at 18 and the later members from 19 up, so inserting a
    /// member shifts every value after it.
    /// </summary>
    public enum AuthenticationResult
    {
        UnknownResult,
        ServerInvalidRequest,
        Success,
        WrongCredentials,
        InvalidPassword,
        InvalidEmail,
        UserNameContainsInvalidCharacters,
        UserNameIsEmpty,
        RndSerialNumberNotRegistered,
        InvalidToken,
        TokenDoesNotExistLocally,
        AlreadyRegistered,
        CustomKitTokenDoesNotExistLocally,
        RequestFailed,
        AuthentionRequestAlreadyPending,
        NoInternetConnection,
        RequireCaptcha,
        AnonymousUserNotRegistered,
        Timeout,
        // Members the code uses that the enum lacked.
        AnonymousRegistrationError, AuthenticationLocked, CommunicationError, CustomKitTokenNeeded, DeviceAlreadyRegistered, Error, Failed, IncorrectToken, ServerError, Untried, UserNotLoggedIn
    }
}
