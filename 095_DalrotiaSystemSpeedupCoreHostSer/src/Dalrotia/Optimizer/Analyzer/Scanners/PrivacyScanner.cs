/*
 * Counts privacy-related files with a fresh JunkScanner over PrivacyDefinitions.Rules, sharing
 * this scanner's Log callback. OnItemFound handlers on this scanner are not passed on.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class PrivacyScanner : ScannerBase, IPrivacyScanner
    {
        public bool CalculateJunk(ref long numberOfFiles, ref long size)
        {
            var junkScanner = new JunkScanner
            {
                Log = Log,
                Rules = PrivacyDefinitions.Rules
            };

            return junkScanner.CalculateJunk(ref numberOfFiles,  ref size);
        }
    }
}
