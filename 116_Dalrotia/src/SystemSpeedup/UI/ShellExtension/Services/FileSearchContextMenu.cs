/*
 * Adds a file-search entry to the shared Explorer menu for every origin except folder items;
 * clicking it launches the main application executable, found in this extension's own folder, with
 * "-FileSearch". The single menu item is built once in the static constructor and returned on
 * every request, so its text and icon come from the UI culture that is current when the type is
 * first initialized.
 */
using Dalrotia.SystemSpeedup.UI.ShellExtension.Properties;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Text;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Services
{
    public class FileSearchContextMenu : IContextMenuService
    {
        private static ToolStripMenuItem _menuItem;

        /// <summary>
        /// Prepare shared menu item.
        /// </summary>
        static FileSearchContextMenu()
        {
            _menuItem = new System.Windows.Forms.ToolStripMenuItem();
            _menuItem.Text = ShellContextMenu.MenuFileSearchFeature;
            _menuItem.Image = new System.Drawing.Icon(Resources.MainContextMenuIcon, SystemInformation.SmallIconSize).ToBitmap();
            _menuItem.Name = "FileSearchContextMenu";

            _menuItem.Click += delegate(object sender, EventArgs args)
            {
                try
                {
                    // ProcessHelper resolves the bare file name against the assembly folder and
                    // returns null when the file is missing; any exception from the launch is
                    // ignored, so a failed click does nothing.
                    ProcessHelper.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", "-FileSearch");
                }
                catch (Exception) { }
            };
        }

        public bool CanShow(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems)
        {
            // Folder items get no entry; files and the folder background both do.
            return (origin != ContextMenuServiceOrigin.Directory);
        }

        public ToolStripMenuItem[] CreateMenu(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems)
        {
            if (origin == ContextMenuServiceOrigin.Directory)
            {
                // Returning null for folders makes the menu builder skip this service entirely, so
                // no separator is added for it.
                return null;
            }

            return new System.Windows.Forms.ToolStripMenuItem[] {
                _menuItem
            };
        }
    }
}
