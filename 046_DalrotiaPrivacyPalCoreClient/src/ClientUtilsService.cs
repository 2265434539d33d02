/*
 * Client proxy for the utils host. Every method except CloseProcess relays to the host through
 * SendRequest. CloseProcess acts on the local machine in a background task and reports Pending at
 * once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientUtilsService : ClientBaseService, IUtilsServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IUtilsServiceHost);
            }
        }

        public UtilsResultBoolResponse GetProcessRunningStatus()
        {
            return SendRequest<UtilsResultBoolResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args)
        {
            Log.Info(LogModule.Core, MethodBase.GetCurrentMethod().Name);
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // GetFileNameWithoutExtension turns a name such as "C:\x\app.exe" into "app"
                    // to match process names. ToList runs GracefulClose on every match first; only
                    // those where it returned false are then force-closed.
                    foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(args.Name)).Where(process => !ApplicationCloser.GracefulClose(process)).ToList())
                    {
                        ApplicationCloser.ForceClose(process);
                    }
                });
            // Returned before the background close finishes, and no completion is reported
            // afterwards.
            return new DefaultResponse {Response = EResponse.Pending};
        }

        public UtilsVersionResponse GetCommonServiceVersion()
        {
            return SendRequest<UtilsVersionResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse GetProcessRunning(UtilsGetProcessRunningArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse RestartWindows()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }
    }
}
