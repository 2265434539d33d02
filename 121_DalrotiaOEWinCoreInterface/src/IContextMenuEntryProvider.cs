/*
 * Supplies context menu entries and whether a separator is shown with them.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IContextMenuEntryProvider
    {
        IList<ContextMenuEntry> ContextMenuItems { get; }

        bool ShowSeparator { get; }
    }
}
