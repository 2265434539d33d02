/*
 * Declares handler signatures for download cancel, completion and failure events; only the failure
 * handler receives the exception.
 */
namespace Dalrotia.OE.WinCore.Interface
{
	public delegate void DownloadFileCanceledEventHandler(object sender, DownloadFileBaseArgs e);
	public delegate void DownloadFileCompletedEventHandler(object sender, DownloadFileBaseArgs e);
	public delegate void DownloadFileErrorEventHandler(object sender, DownloadFileErrorArgs e);
}
