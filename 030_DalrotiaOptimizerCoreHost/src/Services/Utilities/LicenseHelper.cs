/*
 * Asks an external launcher, over a named pipe, to open a web section for login, dashboard or
 * purchase. OpenConnect builds a small JSON command for the chosen section and sends it. It counts
 * the call as a success only when the reply carries the success marker. If that fails, it opens a
 * fixed web address with explorer in the current user's session. The buy section varies with
 * whether the license data reports a paid license.
 */
using System;
using System.IO;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Path = System.IO.Path;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class LicenseHelper
    {
        /// <summary>
        /// Resolved once from the Unity container in the constructor; all pipe lookups and sends go
        /// through it.
        /// </summary>
        private readonly Common.Library.NamedPipe.ISimpleNamedPipeClient _namedPipeClient;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="container">unity container</param>
        public LicenseHelper( Microsoft.Practices.Unity.IUnityContainer container )
        {
            _namedPipeClient = container.Resolve<Common.Library.NamedPipe.ISimpleNamedPipeClient>();
        }

        private string GetLauncherSectionName( bool isPaidLicense )
        {
            // A paid license leads to the renew section, any other to buy.
            return isPaidLicense ? "renew" : "buy";
        }

        private bool IsPaidLicense(Host.Interfaces.LicenseStoreBackendData licenseData)
        {
            // A license counts as paid exactly when Available() on the store data returns true.
            return licenseData.Available();
        }

        private string GetBuyUrlMessage( Host.Interfaces.LicenseStoreBackendData licenseData )
        {
            var paidLicense = IsPaidLicense(licenseData);
            var section = GetLauncherSectionName( paidLicense );
            // Same command shape as the other messages, plus a serviceId, with the section chosen
            // above.
            var message = "{\r\n" +
                             "                \"c\": \"SVC.EXTERNAL.OPENWEBRESOURCE\",\r\n" +
                             "                \"p\":\r\n" +
                             "                {\r\n" +
                             "                    \"serviceId\": \"optimizer\", \r\n" +
                             $"                    \"section\": \"{section}\" \r\n" +
                             "                }\r\n" +
                             "            }";

            return message;
        }

        private string GetShowDashboardMessage()
        {
            var message = "{\r\n" +
                             "                \"c\": \"SVC.EXTERNAL.OPENWEBRESOURCE\",\r\n" +
                             "                \"p\":\r\n" +
                             "                {\r\n" +
                             "                    \"section\": \"dashboard\" \r\n" +
                             "                }\r\n" +
                             "            }";
            return message;
        }

        private string GetLoginMessage()
        {
            var message = "{\r\n" +
                             "                \"c\": \"SVC.EXTERNAL.OPENWEBRESOURCE\",\r\n" +
                             "                \"p\":\r\n" +
                             "                {\r\n" +
                             "                    \"section\": \"login\" \r\n" +
                             "                }\r\n" +
                             "            }";

            return message;
        }
        
        private bool SendMessageToConnect( string message )
        {
            // The pipe is looked up by name on each send; an empty name or a pipe that is not
            // reachable returns false without sending.
            var pipeName = _namedPipeClient.GetPipeName( "ExternalNamedPipe" );
            if (string.IsNullOrWhiteSpace(pipeName) || !_namedPipeClient.IsPipeAvailable(pipeName))
            {
                Optimizer.Common.Tools.Log.Warning( Optimizer.Common.Tools.LogModule.IPC, "No launcher pipe available" );
                return false;
            }

            var returnvalue = _namedPipeClient.SendMessage( pipeName, message );
            // Success needs the reply to contain the success marker; a null, empty or other reply
            // is logged with the pipe name and message and returns false.
            if ( !string.IsNullOrEmpty( returnvalue ) && returnvalue.Contains( "SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS" ) )
            {
                return true;
            }

            var error = "Failed calling URL via Launcher ("+ pipeName + "," + message + ") -> " + returnvalue;
            Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.IPC, error );
            return false;
        }

        /// <summary>
        /// opens the URL Connect 
        /// </summary>
        /// <returns>Returns true if Url approach was successful</returns>
        public bool OpenConnect(ConnectSection section, Host.Interfaces.LicenseStoreBackendData licenseData)
        {
            string message;
            // Any section not listed gets the dashboard message.
            switch ( section )
            {
                case ConnectSection.Login:
                    message = GetLoginMessage();
                    break;
                case ConnectSection.Dashboard:
                    message = GetShowDashboardMessage();
                    break;
                case ConnectSection.Buy:
                    message = GetBuyUrlMessage( licenseData );
                    break;
                default:
                    message = GetShowDashboardMessage();
                    break;
            }

            // The result reflects only the pipe call, so a working fallback below still returns
            // false.
            var result = SendMessageToConnect( message );
            
            // The fallback only covers Buy, Dashboard and Login; other sections get no fallback
            // even though they were sent as dashboard.
            if ( result == false )
            {
                // handling failed launcher url call -> fallback to explorer just to show a url
                switch ( section )
                {
                    case ConnectSection.Buy:
                        Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.IPC, "ShowBuyUrl unsuccessful, using failback" );
                        try
                        {
                            // Paid and unpaid licenses get different addresses; the quotes keep
                            // the address as a single argument for explorer.
                            var url = string.Format( "\"{0}\"", IsPaidLicense(licenseData) ? "https://www.vendor.example/en/optimizer-upgrade-lp" : "https://www.vendor.example/de/optimizer-lp" );
                            // Explorer is started in the session found by
                            // DetectCurrentUserSessionId; any exception is logged and not passed
                            // on.
                            Common.Library.Impersonate.StartInSession( "explorer", url, (uint)GlobalFunctions.DetectCurrentUserSessionId(), false );
                        }
                        catch(Exception e)
                        {
                            Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.IPC, "Unable to open failback url: " + e.Message );
                        }
                        break;
                    // Login shares the dashboard fallback, so both open the same address.
                    case ConnectSection.Dashboard:
                    case ConnectSection.Login:
                        Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.IPC, "ShowDashboard unsuccessful, using fallback" );
                        try
                        {
                            var url =  "\"https://my.vendor.example\"";
                            
                            Common.Library.Impersonate.StartInSession( "explorer", url, (uint)GlobalFunctions.DetectCurrentUserSessionId(), false );
                        }
                        catch(Exception e)
                        {
                            Optimizer.Common.Tools.Log.Error( Optimizer.Common.Tools.LogModule.IPC, "Unable to open fallback url: " + e.Message );
                        }
                        break;
                }
            }
            
            // True only when the launcher confirmed the request.
            return result;
        }
    }
}
