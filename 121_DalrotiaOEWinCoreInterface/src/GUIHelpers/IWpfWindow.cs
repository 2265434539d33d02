using System;

namespace Dalrotia.OE.WinCore.Interface.GUIHelpers
{
    /// <summary>
    /// Passed to Hide to choose how the window disappears: by animation or by a direct visibility
    /// change.
    /// </summary>
    public enum HideMode
    {
        Animate,
        ChangeVisibility
    }

    /// <summary>
    /// Lets components show, hide, minimize and resize a window and hear of focus or closing
    /// without depending on its UI toolkit.
    /// </summary>
    public interface IWpfWindow
    {
        /// <summary>
        /// Occurs when the window was closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Occurs when the window receives focus
        /// </summary>
        event EventHandler Activated;

        /// <summary>
        /// Gets a value indicating whether the window is currently visible.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// handle of the window
        /// </summary>
        IntPtr Handle { get; }

        /// <summary>
        /// Hides the window.
        /// </summary>
        void Hide(HideMode hideMode);

        /// <summary>
        /// Shows the window.
        /// </summary>
        void Show();

        /// <summary>
        /// Minimize the window
        /// </summary>
        void Minimize();

        /// <summary>
        /// Changes the width and height of the window
        /// </summary>
        /// <param name="width">width in pixels</param>
        /// <param name="height">height in pixels</param>
        void Resize(int width, int height);
    }
}
