/*
 * Publishes the installed-app catalogue as its parameters, handing back the same dictionary
 * instance rather than a copy.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    class InstalledAppsReporterEventArgs : AnalyzerEventArgs
    {
        public override string EventType { get { return "installed_app_categories"; } }
        public Dictionary<string, string> AppCatalog { get; set; }

        public override Dictionary<string, string> GetParameters()
        {
            return AppCatalog;
        }
    }
}
