/*
 * Opens a web section (login, dashboard, or buy/renew) for the user. OpenConnect picks a JSON
 * command for the section and sends it to the launcher over a named pipe, and only a reply
 * containing the success marker counts. When that fails, login, dashboard and buy requests fall
 * back to starting explorer with a fixed web address in the current user's session.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.NamedPipe;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class LicenseHelper
    {
        private readonly ISimpleNamedPipeClient _namedPipeClient;

        /// <summary>
        /// The pipe client is resolved once here, so the container must be able to resolve
        /// ISimpleNamedPipeClient at construction time.
        /// </summary>
        public LicenseHelper(IUnityContainer container)
        {
            _namedPipeClient = container.Resolve<ISimpleNamedPipeClient>();
        }

        /// <summary>
        /// Paid licenses get the "renew" section and all others get "buy"; the buy fallback in
        /// OpenConnect uses the same test.
        /// </summary>
        private string GetLauncherSectionName(bool isPaidLicense)
        {
            if (isPaidLicense)
                return "renew";
            else
                return "buy";
        }

        /// <summary>
        /// A license counts as paid whenever its data reports Available().
        /// </summary>
        private bool IsPaidLicense(LicenseStoreBackendData licenseData)
        {
            return licenseData.Available();
        }

        /// <summary>
        /// The section name comes from GetLauncherSectionName, so this part of the JSON is only
        /// ever "renew" or "buy".
        /// </summary>
        private string GetBuyUrlMessage(LicenseStoreBackendData licenseData)
        {
            var isPaidLicense = IsPaidLicense(licenseData);
            var sectionName = GetLauncherSectionName(isPaidLicense);
            return @"{
                ""c"": ""SVC.EXTERNAL.OPENWEBRESOURCE"",
                ""p"":
                {
                    ""serviceId"": ""speedup"",
                    ""section"": """ + sectionName + @""" 
                }
            }";
        }

        private string GetShowDashboardMessage()
        {
            return @"{
                ""c"": ""SVC.EXTERNAL.OPENWEBRESOURCE"",
                ""p"":
                {
                    ""serviceId"": ""speedup"",
                    ""section"": ""dashboard"" 
                }
            }";

        }

        /// <summary>
        /// Unlike the other two messages, this one carries no serviceId.
        /// </summary>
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
        /// Fails without sending when the pipe name is blank or the pipe is not available. After
        /// sending, only a reply containing the success marker returns true. An empty or different
        /// reply is logged together with the pipe name and message, and the method returns false.
        /// </summary>
        private bool SendMessageToConnect(string message)
        {
            string pipeName = _namedPipeClient.GetPipeName("ExternalNamedPipe");
            if (string.IsNullOrWhiteSpace(pipeName) || !(_namedPipeClient.IsPipeAvailable(pipeName)))
            {
                Log.Error(LogModule.CSU_LICENSESTORE, "No launcher pipe available");
                return false;
            }

            string returnMsg = _namedPipeClient.SendMessage(pipeName, message);
            if (!string.IsNullOrEmpty(returnMsg))
            {
                Log.Verbose(LogModule.CSU_LICENSESTORE, "Launcher response: " + returnMsg);
                if (returnMsg.Contains("SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS"))
                {
                    return true;
                }
            }

            string errLog = "Failed calling URL via Launcher " + "(" + pipeName + "," + message + ")" + " -> " + returnMsg;
            Log.Error(LogModule.CSU_LICENSESTORE, errLog);
            return false;
        }

        public bool OpenConnect(ConnectSection section, LicenseStoreBackendData licenseData)
        {
            string message;

            // Any other section value is sent as the dashboard message, but none of the browser
            // fallbacks below apply to it.
            switch (section)
            {
                case ConnectSection.Login:
                    message = GetLoginMessage();
                    break;
                case ConnectSection.Dashboard:
                    message = GetShowDashboardMessage();
                    break;
                case ConnectSection.BuyUrl:
                    message = GetBuyUrlMessage(licenseData);
                    break;
                default:
                    message = GetShowDashboardMessage();
                    break;
            }

            // The return value reflects only the pipe send; a browser fallback that works still
            // leaves it false.
            bool success =  SendMessageToConnect(message);
            if( !success )
            {
                // LAUN-1402 if messaging via launcher newer worked, try to open the webpage directly
                if (section == ConnectSection.Login || section == ConnectSection.Dashboard)
                {
                    Log.Error(LogModule.CSU_LICENSESTORE, "ShowDashboard unsuccessful, using fallback");
                    try
                    {
                        //use shell explorer to open URL in user's default browser
                        string cmdLine = string.Format("\"{0}\"", "https://my.vendor.example");
                        // Explorer runs in the session that DetectCurrentUserSessionId returns, so
                        // the page opens for that user rather than in the host's own session.
                        Impersonate.StartInSession("explorer", cmdLine, (uint)GlobalFunctions.DetectCurrentUserSessionId(), false);
                    }
                    catch(Exception e)
                    {
                        Log.Error(LogModule.CSU_LICENSESTORE, "Unable to open fallback url: " + e.Message);
                    }
                }

                if (section == ConnectSection.BuyUrl)
                {
                    Log.Error(LogModule.CSU_LICENSESTORE, "ShowBuyUrl unsuccessful, using failback");
                    try
                    {
                        //use shell explorer to open URL in user's default browser
                        string offer = IsPaidLicense(licenseData) ?
                                               "https://www.vendor.example/en/renewal-system-speedup?x-a-source=product" :
                                               "https://www.vendor.example/en/vendor-system-speedup?x-a-source=product";
                        string cmdLine = string.Format("\"{0}\"", offer);
                        Impersonate.StartInSession("explorer", cmdLine, (uint)GlobalFunctions.DetectCurrentUserSessionId(), false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.CSU_LICENSESTORE, "Unable to open failback url: " + e.Message);
                    }
                }
            }

            return success;
        }
    }
}
