/*
 * Mutable pairing of a patch type with the severity levels it selects.
 */
namespace ST.Engines.Interop.Patch
{
    public sealed class PatchTypeSeverityFilter
    {
        public PatchType PatchType { get; set; }
        public SeverityLevel[] SeverityLevels { get; set; }
    }
}
