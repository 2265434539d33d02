/*
 * Event data carrying a window title string for a handler that sets the window caption. The value
 * is fixed at construction.
 */
#region using Directives

using System;

#endregion

// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    public class SetWindowTitleEventArgs : EventArgs
    {
        public SetWindowTitleEventArgs(string windowTitle)
        {
            WindowTitle = windowTitle;
        }

        public string WindowTitle { get; }
    }
}
