/*
 * Supplies one context menu entry whose click handler asks the injected feedback reporter to open
 * its feedback page.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray
{
    public class DashboardAccessContextMenuEntryProvider : IContextMenuEntryProvider
    {
        public DashboardAccessContextMenuEntryProvider(
            IContextMenuFeedbackReporter contextMenuFeedbackReporter)
        {
            // The list is created once per provider, and the handler captures the reporter passed
            // in, so each click calls OpenFeedbackPage on that same instance.
            ContextMenuItems = new List<ContextMenuEntry>
            {
                new ContextMenuEntry
                {
                    Title = ResourcesEvreBexSystray.SendFeedbackButtonText,
                    Name = "sendFeedback",
                    App = "launcher",
                    Command = "Feedback",
                    EventHandler = (sender, args) => contextMenuFeedbackReporter.OpenFeedbackPage()
                }
            };
        }

        public IList<ContextMenuEntry> ContextMenuItems { get; }
        /// <summary>
        /// Fixed at true, so this provider always asks for a separator.
        /// </summary>
        public bool ShowSeparator => true;
    }
}
