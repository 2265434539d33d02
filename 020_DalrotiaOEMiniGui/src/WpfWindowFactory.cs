/*
 * Creates a WPF window by type for the given communicator. MiniGui returns a MainWindow with a new
 * WindowHelper; any other value, including RegistrationWindow, throws ArgumentException.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface.GUIHelpers;

namespace Dalrotia.OE.MiniGui
{
	public class WpfWindowFactory
	{
		public enum WpfWindow { MiniGui, RegistrationWindow }

		public static IWpfWindow Create(ICommunicatorClientProxy communicator, WpfWindow windowType)
		{
			switch (windowType)
			{
				case WpfWindow.MiniGui:
					return new MainWindow(communicator, new WindowHelper());
			}
			throw new ArgumentException("Invalid window type", "windowType");
		}
	}
}
