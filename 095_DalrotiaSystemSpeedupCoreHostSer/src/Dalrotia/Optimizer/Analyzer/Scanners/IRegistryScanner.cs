/*
 * Contract for scanners that return a count of registry issues.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public interface IRegistryScanner
    {
        bool CalculateJunk(ref long numberOfIssues);
    }
}
