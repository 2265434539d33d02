/*
 * Only two distinct values exist: the three cancel-type aliases share AuthorizationCanceled's
 * value, so they compare equal to it.
 */
namespace Dalrotia.Connect.Installer.Deployment.App
{
    public enum InstallationError
    {
        AuthorizationCanceled,
        AuthorizationFailed,
        AuthenticationCanceled = AuthorizationCanceled,
        RequestRightsCanceled = AuthorizationCanceled,
        OperationCanceled = AuthorizationCanceled
    }
}
