/*
 * Stores an error report under the "SystemSpeedup" name and uploads the stored reports on a
 * separate call, so saving and sending are independent steps. After each save, an analytics event
 * is sent through whatever IMixpanelServiceHost the injected Unity container can resolve; this is
 * best effort and cannot change the result. Both public calls return Success unless the report
 * code throws.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ErrorReportService : HostBaseService, IErrorReportServiceHost
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Saves the report first, then sends the event. Any exception from Save propagates to the
        /// caller, and no event is sent.
        /// </summary>
        public DefaultResponse CreateReport(ErrorReportCreateArgs args)
        {
            new ErrorReport("SystemSpeedup").Save(args.Identifier, args.Details);
            SendMixpanelEvent();
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// The event goes out only when a Mixpanel host is registered. Any exception, including one
        /// thrown while resolving, is logged as a warning and swallowed so that report creation
        /// still succeeds.
        /// </summary>
        private void SendMixpanelEvent()
        {
            try
            {
                Log.Verbose(LogModule.Host, "Sending mixpanel event about created error report");

                if (Container.IsRegistered<IMixpanelServiceHost>())
                {
                    Container.Resolve<IMixpanelServiceHost>().SendEvent(
                        new MixpanelSendEventArgs(
                            MixpanelEventName.Error,
                            MixpanelEventKey.Error_identifier,
                            String.Empty
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Host, "Unable to send mixpanel event about created error report: " + ex.Message);
            }
        }

        /// <summary>
        /// Uploads the stored reports using the Sentry DSN from GlobalDefinitions.
        /// </summary>
        public DefaultResponse SendReports()
        {
            new ErrorReport("SystemSpeedup").SendAll(GlobalDefinitions.SentryDsn);

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }
    }
}
