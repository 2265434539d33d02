/*
 * Supplies one context menu entry, shown in bold, that runs the handler given to the constructor
 * to open the mini GUI. The list is built once and the same instance is returned on every read,
 * and no separator is requested.
 */
namespace Dalrotia.OE.Systray
{
    using Dalrotia.OE.WinCore.Interface;

    using System;
    using System.Collections.Generic;

    public class ShowMiniGuiContextMenuEntryProvider : IContextMenuEntryProvider
    {
        private readonly IList<ContextMenuEntry> contextMenuItems;

        public ShowMiniGuiContextMenuEntryProvider(EventHandler showMiniGuiEventHandler)
        {
            this.contextMenuItems = new List<ContextMenuEntry>
                                  {
                                      new ContextMenuEntry
                                          {
                                              // The title comes from localized resources, while
                                              // Name is a fixed identifier for the entry.
                                              Title = Dalrotia.OE.Systray.Properties.ResourcesEvreBexSystray.OpenDalrotia,
                                              Name = "openMiniGui",
                                              EventHandler = showMiniGuiEventHandler,
                                              BoldTitle = true
                                          }
                                  };
        }

        public IList<ContextMenuEntry> ContextMenuItems
        {
            get
            {
                return this.contextMenuItems;
            }
        }

        public bool ShowSeparator
        {
            get { return false; }
        }
    }
}
