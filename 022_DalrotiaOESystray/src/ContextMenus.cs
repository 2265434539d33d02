/*
 * Owns the tray's context menu strip and turns ContextMenuEntry values into items on it. The strip
 * is created on first access with the professional renderer. Each added item gets the entry's
 * click handler, a click-tracking handler, an optional checkmark and an optional bold font. Reset
 * empties the strip so it can be rebuilt, and Dispose releases the strip only if it was ever
 * created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Systray
{
    internal class ContextMenus : IDisposable
    {
        private ContextMenuStrip contextMenu;

        public ContextMenuStrip ContextMenu => contextMenu ??
                                               (contextMenu = new ContextMenuStrip
                                               {
                                                   RenderMode = ToolStripRenderMode.Professional
                                               });

        public void AddNewMenuItem(ContextMenuEntry contextMenuEntry)
        {
            // The handler passed to the constructor is attached first, so on a click the entry's
            // own handler runs before the tracking handler added next.
            var contextMenuItem = new ToolStripMenuItem(
                contextMenuEntry.Title,
                null,
                contextMenuEntry.EventHandler,
                contextMenuEntry.Name);

            AddEventTracking(contextMenuEntry.Name, contextMenuItem);

            AdjustCheckBehavior(contextMenuEntry, contextMenuItem);

            AdjustFont(contextMenuEntry, contextMenuItem);

            ContextMenu.Items.Add(contextMenuItem);
        }

        private void AdjustCheckBehavior(ContextMenuEntry contextMenueEntry, ToolStripMenuItem contextMenuItem)
        {
            // Entries with state None get neither CheckOnClick nor a checkmark. All others toggle
            // their checkmark locally on each click, starting from Checked or unchecked.
            if (contextMenueEntry.ContextMenuCheckState != ContextMenuEntry.CheckState.None)
            {
                contextMenuItem.CheckOnClick =
                    !(contextMenueEntry.ContextMenuCheckState == ContextMenuEntry.CheckState.None);
                contextMenuItem.Checked =
                    (contextMenueEntry.ContextMenuCheckState == ContextMenuEntry.CheckState.Checked);
            }
        }

        private void AdjustFont(ContextMenuEntry contextMenueEntry, ToolStripMenuItem contextMenuItem)
        {
            if (contextMenueEntry.BoldTitle)
            {
                Font oldFont = contextMenuItem.Font;
                // The bold font is derived from the item's current font, so the family and size
                // stay the same.
                contextMenuItem.Font = new Font(oldFont, FontStyle.Bold);
            }
        }

        private void AddEventTracking(string itemName, ToolStripMenuItem contextMenuItem)
        {
            contextMenuItem.Click += (sender, arg) => EventTracker.Instance.TrackEventAsync(
                "Launcher Context Menu Clicked",
                new Dictionary<string, string> { { "Item", itemName } });
        }

        public void Reset()
        {
            ContextMenu.Items.Clear();
        }

        protected virtual void Dispose(bool disposing)
        {
            contextMenu?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
