/*
 * Contract for scanners that report a file count and a total byte size.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public interface IJunkScanner
    {
        bool CalculateJunk(ref long numberOfFiles, ref long size);
    }
}
