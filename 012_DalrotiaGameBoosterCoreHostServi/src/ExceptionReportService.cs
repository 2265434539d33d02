/*
 * Turns an error identifier and details into an error report: it resolves the registered
 * IErrorReportService from the injected container, stores the report through it and then asks it
 * to send stored reports right away.
 */
namespace Dalrotia.GameBooster.Core.Host.Services
{
    using System;
    using System.Text;
    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.Infrastructure.Exception;
    using Microsoft.Practices.Unity;

    public class ExceptionReportService : IExceptionReportService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Creates new report for the exception.
        /// </summary>
        /// <param name="identifier">Error identifier</param>
        /// <param name="details">Error details</param>
        public void NewReport(string identifier, string details)
        {
            // With no IErrorReportService registered the report is dropped without logging or
            // throwing.
            if (Container.IsRegistered<IErrorReportService>())
            {
                var errorReportService = Container.Resolve<IErrorReportService>();

                // Details are UTF-8 encoded and then Base64 encoded, so the stored text is plain
                // ASCII; null details make GetBytes throw before any report is created.
                string detailsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(details));

                // create report
                errorReportService.CreateReport(
                    new ErrorReportCreateArgs()
                        {
                            Identifier = identifier,
                            Details = detailsBase64
                        }
                    );

                // try to sent immediately
                errorReportService.SendReports();
            }
        }
    }
}
