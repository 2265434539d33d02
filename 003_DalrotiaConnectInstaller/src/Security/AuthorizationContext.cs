/*
 * Wraps macOS Authorization Services to obtain administrator rights and run a tool with them. One
 * Authorization object is created at construction and reused. RequestElevatedRights extends its
 * rights interactively and sets IsElevated only on success. StartElevatedProcess requests rights
 * again before executing the tool. Every non-success result becomes an InstallationException, with
 * cancellation kept apart from other failures. The static Instance builds one shared context on
 * first access, using the resource dialog text.
 */
using System;
using Dalrotia.Connect.Installer.Deployment.App;
using System.Diagnostics;

namespace Dalrotia.Connect.Installer.Security
{
    public class AuthorizationContext : IAuthorizationContext, IDisposable
    {
        private readonly string dialogText;
        private static AuthorizationContext instance;
        private Authorization authorization;

        public AuthorizationContext(string dialogText)
        {
            this.dialogText = dialogText;
            authorization = Authorization.Create(AuthorizationFlags.Defaults);
        }

        public bool IsElevated { get; private set; }

        public static AuthorizationContext Instance
        {
            get
            {
                // The first access creates the shared context, and later accesses return that same
                // object.
                if (instance == null)
                {
                    instance = new AuthorizationContext(Resources.CredentialsDialogText);
                }
                return instance;
            }
        }

        public void RequestElevatedRights()
        {
            var parameters = new AuthorizationParameters
            {
                PathToSystemPrivilegeTool = Process.GetCurrentProcess().MainModule.FileName
            };

            var environment = new AuthorizationEnvironment
            {
                Prompt = dialogText + "  "
            };

            // InteractionAllowed lets the system show its password dialog, ExtendRights asks for
            // rights not yet held and PartialRights lets a partial grant succeed.
            var flags = AuthorizationFlags.InteractionAllowed | AuthorizationFlags.ExtendRights | AuthorizationFlags.PartialRights;
            var res = authorization.CopyRights(parameters, environment, flags);
            CheckResult(res);

            // This line is reached only when CheckResult did not throw.
            IsElevated = true;
        }

        public void StartElevatedProcess(string path, string[] arguments)
        {
            RequestElevatedRights();

            var res = authorization.ExecuteWithPrivileges(path, AuthorizationFlags.Defaults, arguments);
            CheckResult(res);
        }

        private void CheckResult(int authorizationResult)
        {
            if (authorizationResult == NativeApi.ErrAuthorizationSuccess)
            {
                return;
            }

            // A cancelled dialog maps to AuthorizationCanceled, which the welcome page's exception
            // filter catches. Any other failing code maps to AuthorizationFailed.
            var error = authorizationResult == NativeApi.ErrAuthorizationCanceled
                ? InstallationError.AuthorizationCanceled
                : InstallationError.AuthorizationFailed;
            throw new InstallationException($"Failed to start elevated process. Error: {authorizationResult}", error);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The field is nulled after disposal, so a second Dispose does nothing.
            if (disposing && authorization != null)
            {
                authorization.Dispose();
                authorization = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
