/*
 * Shows an HTML notification on the UI thread through a supplied window callback, and reports
 * whether the active window is fullscreen.
 */
using System;

namespace Dalrotia.OE.UiCore
{
	public interface INotificationInvoker
	{
        void ShowHtmlNotificationOnUiThread(HtmlNotificationParameter htmlNotificationParameter, Action<HtmlNotificationParameter> showHtmlNotificationWindow);
        bool IsActiveWindowFullScreen();
	}
}
