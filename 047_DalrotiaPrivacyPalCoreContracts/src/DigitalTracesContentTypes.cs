// The kinds of rows the digital-traces tool (049) stores and its cleaners switch on (missing from the
// first commit); values as its scanners write them.
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    // the native scan item's Content (113 ApiPrivacy.Content*)
    public enum MasterScannerItemContent { File = 1, Registry = 2, Database = 3, UrlCache = 4 }

    // TracesBrowserSessionInput.Format: file 1, database 2, registry 3
    public enum CleanerResultType { File = 1, Database = 2, Registry = 3 }
}

namespace Dalrotia.PrivacyPal.Core.Contracts.Data
{
    // Format of the history and cookie rows: "99" for whole files, else the database format (1)
    public enum TracesBrowserHistoryContentType { Database = 1, File = 99 }

    public enum TracesBrowserCookiesContentType { Database = 1, File = 99 }

    // Format of the application-usage rows (AppHistoryFormat: registry 1, file 2)
    public enum TracesApplicationUsageContentType { RegistryValue = 1, File = 2, Directory = 3 }
}
