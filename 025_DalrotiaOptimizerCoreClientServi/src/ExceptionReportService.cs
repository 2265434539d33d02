/*
 * Files an error report through an IErrorReportServiceClient resolved from the Unity container and
 * then asks the client to send its reports; if no client is registered nothing happens. Any
 * exception during reporting is caught and ignored, so callers never see one.
 */
using System;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Exception;
using System.Text;

namespace Dalrotia.Optimizer.Core.Client.Services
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
                    var client = Container.Resolve<IErrorReportServiceClient>();
                    // Details go out as Base64 of their UTF-8 bytes, so "ab" is sent as "YWI=".
                    var decoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(details));
                    client.CreateReport(new ErrorReportCreateArgs() { Identifier = identfier, Details = decoded });
                    client.SendReports();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
