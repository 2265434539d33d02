/*
 * Forwards an exception report to an error-report host taken from the Unity container. It
 * Base64-encodes the details text from its UTF-8 bytes, creates a report with the caller's
 * identifier, and then asks the host to send its reports. When no such host is registered, the
 * call does nothing.
 */
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using System;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ExceptionReportService : IExceptionReportService
    {
        #region Dependency Injection

        [Dependency]
        public IUnityContainer Container { get; set; }

        #endregion

        #region Public Methods

        public void NewReport(string identifier, string details)
        {
            if(Container.IsRegistered<IErrorReportServiceHost>())
            {
                IErrorReportServiceBase errorReportServiceHost = Container.Resolve<IErrorReportServiceHost>();
                // Base64 turns the UTF-8 bytes into plain ASCII text; e.g. "é" is the two bytes C3
                // A9 and encodes to "w6k=".
                string encodedDetails = Convert.ToBase64String(Encoding.UTF8.GetBytes(details));
                errorReportServiceHost.CreateReport(new ErrorReportCreateArgs
                    {
                        Identifier = identifier,
                        Details = encodedDetails
                    });
                errorReportServiceHost.SendReports();
            }
        }
        
        #endregion
    }
}
