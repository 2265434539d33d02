/*
 * Wraps a macOS Security authorization session used to gain administrator rights.
 * RequestElevatedRights asks for the right to run this process's own executable as a privileged
 * tool, showing a prompt with the supplied text. StartElevatedProcess requests that right again
 * and then runs a given program with privileges. Any non-zero result becomes an
 * InstallationException, and a user cancel is reported as InstallationError.Canceled so callers
 * can tell it apart from real failures.
 */
using System;
using AppKit;
using Dalrotia.Connect.Installer.Security;

namespace Dalrotia.Connect.Installer
{
    public class AuthorizationContext : IAuthorizationContext, IDisposable
    {
        private const int AuthorizationSuccess = 0;
        /// <summary>
        /// Security framework status returned when the user dismisses the password dialog.
        /// </summary>
        private const int AuthorizationCanceled = -60006;

        private readonly string dialogText;
        private Authorization authorization;

        public AuthorizationContext(string dialogText)
        {
            this.dialogText = dialogText;
            // A single session is created here; rights acquired through it stay with this object
            // until Dispose.
            authorization = Authorization.Create(AuthorizationFlags.Defaults);
        }

        public bool IsElevated { get; private set; }

        public void RequestElevatedRights()
        {
            var authParameters = new AuthorizationParameters
                                 {
                                     PathToSystemPrivilegeTool =
                                         System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName,
                                 };

            var prompt = $"{dialogText}  ";
            var authEnvironment = new AuthorizationEnvironment
                                  {
                                      Prompt = prompt,
                                  };

            // InteractionAllowed lets the system show the password dialog, ExtendRights allows
            // acquiring rights not yet held, and PartialRights accepts a partial grant instead of
            // failing outright.
            var authFlags = AuthorizationFlags.InteractionAllowed |
                            AuthorizationFlags.ExtendRights |
                            AuthorizationFlags.PartialRights;

            var result = authorization.CopyRights(authParameters, authEnvironment, authFlags);
            CheckResult(result);
        }

        public void StartElevatedProcess(string path, string[] arguments)
        {
            // Retain rights
            RequestElevatedRights();

            var result = authorization.ExecuteWithPrivileges(path, AuthorizationFlags.Defaults, arguments);
            CheckResult(result);
        }

        private void CheckResult(int authorizationResult)
        {
            if (authorizationResult != AuthorizationSuccess)
            {
                // A result of -60006 yields InstallationError.Canceled; any other non-zero value
                // yields ElevatedProcess.
                throw new InstallationException($"Failed to start elevated process. Error: {authorizationResult}",
                                                authorizationResult == AuthorizationCanceled
                                                    ? InstallationError.Canceled
                                                    : InstallationError.ElevatedProcess);
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (authorization != null)
                {
                    authorization.Dispose();
                    authorization = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
