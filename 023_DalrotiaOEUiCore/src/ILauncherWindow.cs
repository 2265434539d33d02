/*
 * Abstracts a launcher window: Closed and Activated events, its visible and minimized state, a
 * native handle, integer position and size, and calls to show, hide, close, minimize, restore,
 * resize and link a main window.
 */
using System;

namespace Dalrotia.OE.UiCore
{
	public interface ILauncherWindow
	{
        event EventHandler Closed;

        event EventHandler Activated;

		bool IsVisible { get; }

		bool IsMinimized { get; }

		IntPtr Handle { get; }

		int Top { get; }

		int Left { get; }

		int Width { get; }

		int Height { get; }

        void SetMainWindow(ILauncherMainWindow launcherMainWindow);

		void Hide();

		void Close();

		void Show();

		void Minimize();

		void Restore();

		void SetWindowPlacement(int width, int height);
	}
}
