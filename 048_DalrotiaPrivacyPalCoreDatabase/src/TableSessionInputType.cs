// The kinds of rows in TracesBrowserSessionInput (missing from the first commit); the scanner writes file 1,
// database 2 and registry 3.
namespace Dalrotia.PrivacyPal.Core.Database
{
    public enum TableSessionInputType
    {
        FILE_SYSTEM = 1,
        FILE_SYSTEM_LEGACY = 2,
        REGISTRY = 3
    }
}
