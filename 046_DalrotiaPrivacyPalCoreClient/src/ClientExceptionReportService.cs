/*
 * Turns an exception report into an error-report request. The details are UTF-8 encoded and
 * Base64-wrapped, a report is created under the given identifier, and then all reports are sent.
 * The container is checked for a client error-report service first and a host service second; if
 * neither is registered, the report is dropped without a trace.
 */
using System;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientExceptionReportService : IExceptionReportService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void NewReport(
            string identfier,
            string details)
        {
            if (Container.IsRegistered<IErrorReportServiceClient>())
            {
                var errorReportClient = Container.Resolve<IErrorReportServiceClient>();

                // Details become Base64 of their UTF-8 bytes, so "Hi" becomes "SGk=". A null
                // details string throws here, before any request is made.
                var detailsBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(details));

                errorReportClient.CreateReport(
                    new ErrorReportCreateArgs
                        {
                            Identifier = identfier,
                            Details = detailsBase64
                        });

                errorReportClient.SendReports();
            }
            else if (Container.IsRegistered<IErrorReportServiceHost>())
            {
                var errorReportClient = Container.Resolve<IErrorReportServiceHost>();

                var detailsBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(details));

                errorReportClient.CreateReport(
                    new ErrorReportCreateArgs
                        {
                            Identifier = identfier,
                            Details = detailsBase64
                        });

                errorReportClient.SendReports();
            }
        }
    }
}
