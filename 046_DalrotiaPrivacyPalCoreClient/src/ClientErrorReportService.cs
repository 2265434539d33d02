using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    /// <summary>
    /// Sends error reports through the service; if the service cannot be reached, the client writes
    /// or sends them itself.
    /// </summary>
    public class ClientErrorReportService : ClientBaseService, IErrorReportServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IErrorReportServiceHost);
            }
        }

        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            try
            {
                // Any exception, such as the service not running, falls through to the local save
                // below.
                return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
                // Service is not running continue to default code
            }

            /*
             * The error report file is created by the client,
             * so it is saved under the same name here too.
             */
            try
            {
                // Saved under the same product name the service uses, so the service finds these
                // files later.
                new ErrorReport("PrivacyPal").Save(args.Identifier, args.Details);
                return new DefaultResponse {Response = EResponse.OK};
            }
            catch (Exception)
            {
                // We cannot save it, so such a thing does not exist for us.
                return new DefaultResponse {Response = EResponse.Failed};
            }
        }

        public DefaultResponse SendReports()
        {
            try
            {
                return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
            }
            catch (Exception)
            {
                // Service is not running continue to default code
            }

            /*
             * Normally the service sends the error reports.
             * If it can't, the client sends them itself.
             */
            try
            {
                // Only reached when the service call threw; the client sends everything still
                // queued straight to the Sentry DSN.
                new ErrorReport("PrivacyPal").SendAll(GlobalDefinitions.SentryDsn);
                return new DefaultResponse {Response = EResponse.OK};
            }
            catch (Exception)
            {
                return new DefaultResponse {Response = EResponse.Failed};
            }
        }
    }
}
