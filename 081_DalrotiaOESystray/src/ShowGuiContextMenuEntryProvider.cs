/*
 * Supplies a context menu with a single bold entry for opening the GUI, titled from resources and
 * carrying the caller's event handler, which is the only state the constructor takes.
 */
using System;
using System.Collections.Generic;

using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray
{
    public class ShowGuiContextMenuEntryProvider : IContextMenuEntryProvider
    {
        public ShowGuiContextMenuEntryProvider(EventHandler showGuiEventHandler)
        {
            // The handler is stored on the entry as given, with no null check, so a null handler
            // gives an entry with no handler.
            this.ContextMenuItems = new List<ContextMenuEntry>
                                    {
                                        new ContextMenuEntry
                                        {
                                            Title = ResourcesEvreBexSystray.OpenDalrotia,
                                            Name = "openMiniGui",
                                            App = "launcher",
                                            Command = "Open",
                                            EventHandler = showGuiEventHandler,
                                            BoldTitle = true
                                        }
                                    };
        }

        public IList<ContextMenuEntry> ContextMenuItems { get; private set; }

        public bool ShowSeparator
        {
            get
            {
                // Fixed false, so this provider never requests a separator.
                return false;
            }
        }
    }
}
