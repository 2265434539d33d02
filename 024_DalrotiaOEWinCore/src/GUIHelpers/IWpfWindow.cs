/*
 * Declares a window contract whose Hide takes a HideMode that chooses between animating and
 * changing visibility.
 */
using System;

namespace Dalrotia.OE.WinCore.GUIHelpers
{
	public enum HideMode
	{
		Animate,
		ChangeVisibility
	}

	public interface IWpfWindow
	{
		event EventHandler Closed;
		event EventHandler Activated;
		bool IsVisible { get; }

		void Hide(HideMode hideMode);
		void Show();
		void SetUserData(string uniqueId, string registerSubtitleText);
	}
}
