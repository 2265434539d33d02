/*
 * Shows an Ipm with its HTML content and id, and exposes an IpmClosed event for its closing.
 */
using System;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.UiCore
{
	public interface IIpmPresenter
	{
		event EventHandler<IpmClosedEventArgs> IpmClosed;

		void Show(Ipm ipm, string htmlContent, string ipmId);
	}
}
