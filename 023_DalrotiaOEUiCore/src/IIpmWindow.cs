/*
 * Extends a launcher window for an Ipm, shown for a duration at a WindowPosition, with an
 * IpmClosed event.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
	public interface IIpmWindow : ILauncherWindow
	{
		event EventHandler<IpmClosedEventArgs> IpmClosed;

		void Show(TimeSpan duration, WindowPosition windowPosition);
	}
}
