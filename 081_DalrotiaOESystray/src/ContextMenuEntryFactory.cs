/*
 * Converts a ContextMenuEntry into a WinForms ToolStripMenuItem, copying the title and name,
 * wiring the entry's click handler and applying its check state and bold font. When the entry has
 * a handler, a second click handler sends usage tracking to both the analytics tracker and the
 * app-events sender. That tracking reads the entry's App and Command at click time.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.Acp.Common;
using System.Drawing;
using System.Windows.Forms;
using ServiceStack.Text;

namespace Dalrotia.OE.Systray
{
    internal static class ContextMenuEntryFactory
    {
        public static ToolStripMenuItem CreateMenuItem(ContextMenuEntry contextMenuEntry, IAppEventsSender appEventsSender)
        {
            var menuItem = new ToolStripMenuItem(contextMenuEntry.Title)
            {
                Name = contextMenuEntry.Name,
                AccessibleName = contextMenuEntry.Name
            };

            // Entries without a handler get no click behaviour and no tracking. The entry's own
            // handler is subscribed first, so on each click it runs before tracking.
            if (contextMenuEntry.EventHandler != null)
            {
                menuItem.Click += contextMenuEntry.EventHandler;
                AddEventTracking(contextMenuEntry, menuItem, appEventsSender);
            }

            AdjustCheckBehavior(contextMenuEntry, menuItem);
            AdjustFont(contextMenuEntry, menuItem);
            return menuItem;
        }

        private static void AdjustCheckBehavior(ContextMenuEntry contextMenueEntry, ToolStripMenuItem contextMenuItem)
        {
            // NoCheck entries keep the ToolStripMenuItem defaults; any other state makes the item
            // toggle on click, starting checked only for Checked.
            if (contextMenueEntry.ContextMenuCheckState != ContextMenuEntry.CheckState.NoCheck)
            {
                contextMenuItem.CheckOnClick = contextMenueEntry.ContextMenuCheckState != ContextMenuEntry.CheckState.NoCheck;
                contextMenuItem.Checked = contextMenueEntry.ContextMenuCheckState == ContextMenuEntry.CheckState.Checked;
            }
        }

        private static void AdjustFont(ContextMenuEntry contextMenueEntry, ToolStripMenuItem contextMenuItem)
        {
            if (contextMenueEntry.BoldTitle)
            {
                var baseFont = contextMenuItem.Font;
                // A new bold Font derived from the item's current font replaces it; other entries
                // keep the inherited font.
                contextMenuItem.Font = new Font(baseFont, FontStyle.Bold);
            }
        }

        private static void AddEventTracking(ContextMenuEntry contextMenueEntry, ToolStripMenuItem contextMenuItem, IAppEventsSender appEventsSender)
        {
            contextMenuItem.Click += (sender, arg) =>
            {
                // App is read when the click fires, so an entry that computes it, like the
                // manage-antivirus entry, reports the value current at that moment.
                OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Context Menu Clicked", new Dictionary<string, object>
                {
                    { "App", contextMenueEntry.App},
                    { "Command", contextMenueEntry.Command}
                });

                appEventsSender.SendEvent(new AppEvents
                {
                    EventType = "FeatureUsed",
                    Name = "ContextMenuClicked",
                    Service = "Launcher",
                    Parameters = new JsonObjectWrapper(JsonSerializer.SerializeToString(new ContextMenuAppEventsParameters
                    {
                        Command = contextMenueEntry.Command,
                        Version = OeProductInfo.Instance.CurrentVersion.ToString()
                    }))
                });
            };
        }
    }
}
