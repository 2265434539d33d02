/*
 * Opens launcher web sections (login, dashboard, or buy/renew) by sending small JSON commands over
 * the launcher's named pipe. OpenConnect picks the message for the requested section and sends it.
 * Success requires a reply that contains the success marker for the open-web-resource command.
 * Only for the buy section, a failed send falls back to launching the shop address through
 * explorer in the active user's session. Even then the method still reports the pipe failure.
 */
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.CommonUtils.Launcher;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Utilities
{
    public class LicenseHelper
    {
        private readonly ISimpleNamedPipeClient _namedPipeClient;

        public LicenseHelper(IUnityContainer container)
        {
            _namedPipeClient = container.Resolve<ISimpleNamedPipeClient>();
        }
        
        /// <summary>
        /// A license whose data reports Available() is treated as paid, so the launcher is sent to
        /// "renew" rather than "buy".
        /// </summary>
        private string GetLauncherSectionName(bool isPaidLicense)
        {
            if (!isPaidLicense)
            {
                return "buy";
            }
            return "renew";
        }

        private bool IsPaidLicense(LicenseStoreBackendData licenseData)
        {
            return licenseData.Available();
        }

        private string GetBuyUrlMessage(LicenseStoreBackendData licenseData)
        {
            var isPaidLicense = IsPaidLicense(licenseData);
            var licenseSection = GetLauncherSectionName(isPaidLicense);

            // The command name goes in "c" and its parameters in "p". The section string is
            // spliced into the JSON literal directly, so it must not contain quotes.
            return @"{
                ""c"": ""SVC.EXTERNAL.OPENWEBRESOURCE"",
                ""p"":
                {
                    ""serviceId"": ""PrivacyPal"", 
                    ""section"": """ + licenseSection + @""" 
                }
            }";
        }

        private string GetShowDashboardMessage()
        {
            return @"{
                ""c"": ""SVC.EXTERNAL.OPENWEBRESOURCE"",
                ""p"":
                {
                    ""section"": ""dashboard"" 
                }
            }";
        }

        private string GetLoginMessage()
        {
            return @"{
                ""c"": ""SVC.EXTERNAL.OPENWEBRESOURCE"",
                ""p"":
                {
                    ""section"": ""login"" 
                }
            }";
        }

        /// <summary>
        /// Both a reachable pipe and a non-blank pipe name are required before sending. A null,
        /// empty or unexpected reply is logged with the pipe name and the message, and reported as
        /// false.
        /// </summary>
        private bool SendMessageToConnect(string message)
        {
            var pipeName = _namedPipeClient.GetPipeName("ExternalNamedPipe");
            if (!_namedPipeClient.IsPipeAvailable() || string.IsNullOrWhiteSpace(pipeName))
            {
                Log.Warning(LogModule.PrivacyPalLicense, "No launcher pipe available");
                return false;
            }

            var connectData = _namedPipeClient.SendMessage(pipeName, message);
            if (!string.IsNullOrEmpty(connectData) &&
                connectData.Contains("SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS"))
            {
                return true;
            }

            var diagnosticMessage = "Failed calling URL via Launcher (" + pipeName + "," + message + ") -> " + connectData;
            Log.Error(LogModule.PrivacyPalLicense, diagnosticMessage);

            return false;
        }

        public bool OpenConnect(ConnectSection section, LicenseStoreBackendData licenseData)
        {
            string messageToSend;

            // Any section other than Login, Dashboard or Buy falls back to the dashboard message.
            switch (section)
            {
                case ConnectSection.Login:
                    messageToSend = GetLoginMessage();
                    break;

                case ConnectSection.Dashboard:
                    messageToSend = GetShowDashboardMessage();
                    break;

                case ConnectSection.Buy:
                    messageToSend = GetBuyUrlMessage(licenseData);
                    break;

                default:
                    messageToSend = GetShowDashboardMessage();
                    break;
            }

            var ret = SendMessageToConnect(messageToSend);

            // The fallback runs only for Buy. Its own exceptions are logged and never change the
            // return value, so callers see false even if the browser opened.
            if (!ret && section == ConnectSection.Buy)
            {
                Log.Error(LogModule.PrivacyPalLicense, "ShowBuyUrl unsuccessful, using failback");
                try
                {
                    Impersonate.StartInSession(
                        "explorer", 
                        "\"https://shop.example/en/store\"",
                        (uint)GlobalFunctions.DetectCurrentUserSessionId(),
                        false);
                }
                catch (System.Exception ex)
                {
                    Log.Error(LogModule.PrivacyPalLicense, "Unable to open failback url: " + ex.Message);
                }
            }

            return ret;
        }
    }
}
