/*
 * Same shape as IJunkScanner: it reports a file count and a total size.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public interface IPrivacyScanner
    {
        bool CalculateJunk(ref long numberOfFiles, ref long size);
    }
}
