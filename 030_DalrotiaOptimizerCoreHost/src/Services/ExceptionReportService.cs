/*
 * Hands an error report to the registered error-report host, Base64-encoding the UTF-8 bytes of
 * the details, then asks it to send at once; with no host registered the call does nothing.
 */
using System;
using System.Text;

using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Infrastructure.Exception;
using Dalrotia.Optimizer.Core.Services.Interface;


namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class ExceptionReportService : IExceptionReportService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void NewReport(string identifier, string details)
        {
            if (Container.IsRegistered<IErrorReportServiceHost>())
            {
                var service = Container.Resolve<IErrorReportServiceHost>();
                var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(details));
                service.CreateReport(new ErrorReportCreateArgs() { Identifier = identifier, Details = encoded });
                service.SendReports();
            }
        }
    }
}
