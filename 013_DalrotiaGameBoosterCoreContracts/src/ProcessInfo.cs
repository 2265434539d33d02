/*
 * One process entry. It doesn't override Equals, so value comparisons go through
 * ProcessInfoComparer.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public class ProcessInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string CommandLine { get; set; }
        public bool IsHidden { get; set; }
        public bool IsContextAdmin { get; set; }
    }
}
