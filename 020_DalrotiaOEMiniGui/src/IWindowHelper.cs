/*
 * Declares helpers that hide a WPF window from Alt+Tab and move it to a WindowHelper position, the
 * notification area or the center. They also switch to a window handle with or without the Alt+Tab
 * sequence. UmbrellaStatus holds Open or Closed.
 */
using System;
using System.Windows;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public enum WindowSwitchingMethhod
    {
        UseAltTabSequence,
        DoNotUseAltTabSequence
    }

    public enum UmbrellaStatus
    {
        Open,
        Closed
    }

    public interface IWindowHelper
    {
        void HideFromAltTab(Window window);
        void MoveToPosition(WindowHelper.WindowPosition pos, Window window,
            double margin, double width, double height);
        void MoveToNotificationArea(Window window, double margin);
        void MoveToCenter(Window window);

        void SwitchToThisWindow(IntPtr hwnd, WindowSwitchingMethhod method);
    }
}
