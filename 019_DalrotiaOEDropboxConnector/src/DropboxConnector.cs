/*
 * Exposes, through MEF, a Dropbox connector that reports its installed version and sign-in state,
 * but only while a user is logged on. With no logged-on user SID, GetDeviceState reports DISABLED
 * and GetServiceStatus returns null; otherwise the base class and the status data decide. Start
 * and login-type session changes both call RefreshDeviceState. The sign-in flag depends only on
 * whether info.json exists in the Dropbox folder taken from the install location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Extensions;

using ServiceStatus = Dalrotia.OE.WinCore.ServiceStatus;
namespace Dalrotia.OE.DropboxConnector
{
    /// <summary>
    /// Dropbox Connector
    /// </summary>
    [Export(typeof(IServiceModule))]
    [Export(typeof(IServiceStatusProvider))]
    public class DropboxConnector : DesktopApplicationConnector, IServiceModule
    {
        /// <summary>
        /// MEF supplies both dependencies, and the base class is given the fixed name "dropbox".
        /// </summary>
        [ImportingConstructor]
        public DropboxConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager)
            : base(desktopApplications, "dropbox", sessionManager)
        { }

        public string Name { get { return "DropboxConnector"; } }
        
        // Written against an older DesktopApplicationConnector: the state is a StatusData there now, and the
        // status is given by GetServiceStatus.
        protected override StatusData GetDeviceState()
        {
            var sid = SessionUtils.GetLoggedOnUserSid();
            if (string.IsNullOrEmpty(sid))
            {
                return new StatusData(Dalrotia.OE.WinCore.Interface.ServiceModel.Status.DISABLED);
            }
            return base.GetDeviceState();
        }

        public override IServiceStatus GetServiceStatus()
        {
            var sid = SessionUtils.GetLoggedOnUserSid();
            if (string.IsNullOrEmpty(sid))
            {
                return null;
            }
            try
            {
                // The status pairs the display version with the 0 or 1 flag from UserIsSignedIn;
                // if either call throws, the catch below turns the failure into null.
                return ServiceStatus.Create(new DesktopApplicationStatusData<DropboxGeneralStatusData>(new DropboxGeneralStatusData(GetDisplayVersion(), UserIsSignedIn())));
            }
            catch
            {
                // Do nothing, simply return null
                return null;
            }
        }

        public bool Start()
        {
            RefreshDeviceState();
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            // Only login-type reasons refresh here, so other session changes leave the state as it
            // was.
            if (reason.IsKindOfLogin())
            {
                RefreshDeviceState();
            }
        }

        /*
         * Gets the signin status for the general status 
         * args: none
         * returns: 1 - signed 
         *          0 - not signed
         * **/
        private int UserIsSignedIn()
        {
            if (IsInstalled())
            {
                var installLocation = AppInfo.InstallLocation;
                if (!string.IsNullOrEmpty(installLocation))
                {
                    // Keeps the path up to and including the first "Dropbox\", so
                    // "C:\Apps\Dropbox\bin\" becomes "C:\Apps\Dropbox\".
                    var configPath = installLocation.Remove(AppInfo.InstallLocation.IndexOf(@"Dropbox\", StringComparison.CurrentCulture) + @"Dropbox\".Length);
                    // Only the presence of info.json is tested; its content is never read.
                    if( !SystemIOWrapper.Instance.FileExists(Path.Combine(configPath, "info.json")) )
                        return 0;
                    return 1;
                }
            }
            return 0;
        }
    }
}
