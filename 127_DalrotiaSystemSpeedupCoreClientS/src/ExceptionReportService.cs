/*
 * Forwards an error report to the error report client when the Unity container has one registered,
 * and drops any exception so reporting never throws to the caller.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using System;
using System.Text;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class ExceptionReportService : IExceptionReportService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void NewReport(string identfier, string details)
        {
            try
            {
                if (Container.IsRegistered<IErrorReportServiceClient>())
                {
                    IErrorReportServiceBase errorReportBase = Container.Resolve<IErrorReportServiceClient>();
                    // Details are sent as Base64 of their UTF-8 bytes, so "ab" becomes "YWI="; a
                    // null details string throws here and is swallowed.
                    errorReportBase.CreateReport(new ErrorReportCreateArgs() { Identifier = identfier, Details = Convert.ToBase64String(Encoding.UTF8.GetBytes(details)) });
                    errorReportBase.SendReports();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
