/*
 * Mutable pair of expected domain and host name strings, with no checks on either.
 */
namespace ST.Engines.Interop.Patch
{
    public sealed class ResolutionInfo
    {
        public string ExpectedDomain { get; set; }

        public string ExpectedHostName { get; set; }
    }
}
