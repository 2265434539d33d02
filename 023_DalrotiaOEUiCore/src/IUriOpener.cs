/*
 * Opens raw URI strings, plainly or with a target, window id and position; it takes an IUriHandler
 * through SetUriHandler, opens a connection error page and marks the launcher ready.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
	public interface IUriOpener
	{
		void SetUriHandler(IUriHandler uriHandler);
        void OpenUri(string rawUri, string target, string windowId, WindowPosition windowPosition);
        void OpenUri(string rawUri);
		void OpenConnectionErrorPage();
		void SetLauncherReady(string target, string rawUri);
	}
}
