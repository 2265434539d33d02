/*
 * Defines the set of outcomes an authentication attempt can report, as a single enum.
 */
namespace Dalrotia.OE.Communicator.Interface
{
    public enum AuthenticationResult
    {
        /// <summary>
        /// Zero is the default value of any enum field or variable, so an unset result reads as
        /// UnknownResult.
        /// </summary>
        UnknownResult = 0,
        /// <summary>
        /// The following members take consecutive numbers by position, so inserting or reordering
        /// members changes their numeric values.
        /// </summary>
        ServerInvalidRequest,
        Success,   // successfull authentication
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
    }
}
