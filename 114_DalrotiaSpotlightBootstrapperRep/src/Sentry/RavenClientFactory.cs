/*
 * Builds the SharpRaven client with the caller's scrubber attached, choosing the DSN from the
 * security registry's SentryProject value. Only the exact value "DEV" selects the dev DSN; a
 * missing value, a failed read or any other value selects prod.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using SharpRaven;
using SharpRaven.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry
{
    public class RavenClientFactory
    {
        private const string SentryDsnProd = "https://SENTRY_PROD_KEY@sentry.example/8";
        private const string SentryDsnDev = "https://SENTRY_DEV_KEY@sentry.example/9";
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;

        public RavenClientFactory(IDalrotiaSecurityRegistry dalrotiaSecurityRegistry)
        {
            _dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
        }

        private string SentryDsn
        {
            get
            {
                string sentryProject = null;

                try
                {
                    sentryProject = _dalrotiaSecurityRegistry.Read("SentryProject", null);
                }
                catch
                {
                    // ignored
                }

                // The comparison is ordinal and case-sensitive, so "dev" still selects the prod
                // DSN.
                return sentryProject == "DEV" ? SentryDsnDev : SentryDsnProd;
            }
        }

        public IRavenClient Create(IScrubber logScrubber)
        {
            return new RavenClient(SentryDsn)
            {
                LogScrubber = logScrubber
            };
        }
    }
}
