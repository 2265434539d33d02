/*
 * Counts privacy files by running a new JunkScanner with the privacy rules and this scanner's log.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners
{
	public class PrivacyScanner : ScannerBase
	{
		public bool CalculateJunk(ref long numberOfFiles, ref long size)
		{
			var tempScanner = new JunkScanner() { Log = this.Log, Rules = PrivacyDefinitions.Rules };
			return tempScanner.CalculateJunk(ref numberOfFiles, ref size);
		}
	}
}
