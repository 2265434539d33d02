/*
 * Opens with ConnectWebParameters; the second overload passes a ConnectWebOpenResult and an HTTP
 * status code to a callback when it finishes.
 */
using System.Net;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
	public interface IConnectWebAccessor
	{
		void Open(ConnectWebParameters parameters);
        void Open(ConnectWebParameters parameters, System.Action<ConnectWebOpenResult, System.Net.HttpStatusCode> onFinished);
	}
}
