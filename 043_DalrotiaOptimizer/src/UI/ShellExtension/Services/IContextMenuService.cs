/*
 * Defines the contract for a shell-menu contributor: CanShow decides whether it takes part for a
 * click origin, and CreateMenu returns the items to add.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalrotia.Optimizer.UI.ShellExtension.Services {
    public enum ContextMenuServiceOrigin {
        /// <summary>
        /// The default value, used when no known shell association applies.
        /// </summary>
        Unknown,
        Directory,
        AllFiles,
        Desktop
    }

    public interface IContextMenuService {
        bool CanShow(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems);

        ToolStripMenuItem[] CreateMenu(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems);
    }
}
