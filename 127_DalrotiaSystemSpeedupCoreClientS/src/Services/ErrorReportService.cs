/*
 * Error-report client that asks the host to create or send reports. When the host call throws, it
 * does the work in-process through ErrorReport for "SystemSpeedup". Only an exception triggers the
 * local fallback; any response the host returns, including an error, is passed back unchanged.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;
using System.Reflection;

#pragma warning disable 1591

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ErrorReportService : ClientBaseService, IErrorReportServiceClient
    {

        protected override Type HostServiceType { get { return (typeof(IErrorReportServiceHost)); } }

        public ErrorReportService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        /// <summary>
        /// Falls back to saving the report locally under args.Identifier with args.Details. Error
        /// is returned only when both the host request and the local save throw.
        /// </summary>
        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            try
            {
                return (SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod()));
            }
            catch(Exception) // shortcut if we can communicate with host
            {
            }

            try
            {
                Optimizer.Common.Tools.ErrorReport report = new Optimizer.Common.Tools.ErrorReport("SystemSpeedup");
                report.Save(args.Identifier, args.Details);
                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (Exception) { }

            return new DefaultResponse { Response = EResponse.Error };
        }

         /// <summary>
         /// Falls back to sending every stored report to GlobalDefinitions.SentryDsn from this
         /// process, returning Error only if that also throws.
         /// </summary>
         public DefaultResponse SendReports()
         {
            try
            {
                return (SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod()));
            }
            catch (Exception) // shortcut if we can communicate with host
            {
            }

            try
            {
                Optimizer.Common.Tools.ErrorReport report = new Optimizer.Common.Tools.ErrorReport("SystemSpeedup");
                report.SendAll(GlobalDefinitions.SentryDsn);
                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (Exception) { }

            return new DefaultResponse { Response = EResponse.Error };
        }

    }
}
