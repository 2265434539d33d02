/*
 * Declares the handler signature that receives the sender and a scanner's found-item arguments.
 */
namespace Dalrotia.Optimizer.Analyzer.Scanners {
	
	public delegate void ScannerOnItemFoundEventHandler(object sender, ScannerOnItemFoundEventArgs args);

}
