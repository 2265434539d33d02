/*
 * Looks up an icon path by id asynchronously and delivers it through a callback.
 */
using System;

namespace Dalrotia.OE.UiCore
{
	public interface IHtmlNotificationIconProvider
	{
	    void GetIconPathAsync(string iconId, Action<string> resultCallback);
	}
}
