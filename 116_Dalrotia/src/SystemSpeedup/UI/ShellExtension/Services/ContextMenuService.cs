/*
 * Marks where a shell menu request comes from. CanShow decides whether a provider offers items for
 * the folder and selection, and CreateMenu builds them.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Services
{
    public enum ContextMenuServiceOrigin
    {
        Unknown,
        Directory,
        AllFiles,
        Desktop
    }

    public interface IContextMenuService
    {
        bool CanShow(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems);

        ToolStripMenuItem[] CreateMenu(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems);
    }
}
