/*
 * Merges the context menu entries of two injected providers into one list, with dashboard-access
 * entries first and default-view entries after them, and always reports that a separator is
 * wanted.
 */
namespace Dalrotia.OE.Systray
{
    using Dalrotia.OE.WinCore.Interface;
    using System.Collections.Generic;
    using System.Linq;

    public class ContextMenusOnTopOfSeperator : IContextMenuEntryProvider
    {
        private readonly DashboardAccessContextMenuEntryProvider dashboardAccessContextMenuEntryProvider;
        private readonly DefaultViewContextMenuEntryProvider defaultViewContextMenuEntryProvider;

        public ContextMenusOnTopOfSeperator(
            DashboardAccessContextMenuEntryProvider dashboardAccessContextMenuEntryProvider, 
            DefaultViewContextMenuEntryProvider defaultViewContextMenuEntryProvider)
        {
            this.dashboardAccessContextMenuEntryProvider = dashboardAccessContextMenuEntryProvider;
            this.defaultViewContextMenuEntryProvider = defaultViewContextMenuEntryProvider;
        }

        public IList<ContextMenuEntry> ContextMenuItems
        {
            get
            {
                // ToList builds a new list on every read, so the AddRange below never alters the
                // dashboard provider's own collection.
                List<ContextMenuEntry> list = dashboardAccessContextMenuEntryProvider.ContextMenuItems.ToList();
                list.AddRange(defaultViewContextMenuEntryProvider.ContextMenuItems);
                return list;
            }
        }

        public bool ShowSeparator
        {
            get
            {
                // Stays true even when both providers return no entries.
                return true;
            }
        }
    }
}
