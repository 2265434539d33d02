/*
 * Builds the desktop-cleaner shell submenu and runs its actions. CanShow checks a registry switch
 * and the origin. CreateMenu builds a root item with an icon, then adds either the whole-desktop
 * commands or an archive item for the selection, followed by a separator and a help item. Each
 * click handler creates a DesktopCleaner and calls one of its consolidate methods, passing the
 * backup folder name from GetTargetName. A paid license lets registry settings override the day
 * counts, the folder name and custom types, while a free license always uses the defaults. Any
 * exception from an action is discarded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalrotia.Optimizer.DesktopCleaner;
using Dalrotia.Optimizer.UI.ShellExtension.Text;
using Dalrotia.Optimizer.UI.ShellExtension.Utils;

namespace Dalrotia.Optimizer.UI.ShellExtension.Services {
    public class DesktopCleanerContextMenu : IContextMenuService {
        #region aux functions

        /// <summary>
        /// Any() short-circuits, so an empty selection returns false and leaves the archive item
        /// disabled. The enumerable is walked twice.
        /// </summary>
        private bool SelectedItemsOnDesktop(IEnumerable<string> selectedItems, bool allowDesktopRoot) {
            return selectedItems.Any() && selectedItems.All(item => ItemOnDesktop(item, allowDesktopRoot));
        }

        private bool ItemOnDesktop(string item, bool allowDesktopRoot) {
            if (string.IsNullOrWhiteSpace(item))
                return false;

            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // The desktop folder itself is compared as given, ignoring case, and rejected when the
            // root is not allowed.
            if (!allowDesktopRoot && item.Equals(desktopPath, StringComparison.InvariantCultureIgnoreCase))
                return false;

            return Path.GetFullPath(item).StartsWith(desktopPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A custom name is returned only when the license is paid, CustomBackupFolder is 1, and
        /// the name is non-blank and contains no invalid file-name characters. For example,
        /// "My:Backup" contains ':' and falls back to the default name.
        /// </summary>
        private string GetTargetName() {
            int CustomNameSetting = OptimizerLicense.IsPaid() ? OptimizerSettings.GetValue("DesktopCleaner", "CustomBackupFolder", 0) : 0;
            if (CustomNameSetting == 1) {
                string customName = OptimizerSettings.GetValue("DesktopCleaner", "CustomBackupFolderName", ShellContextMenu.DesktopCleanerBackupsDirName);
                if (!string.IsNullOrWhiteSpace(customName) && customName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                    return customName;
            }

            return ShellContextMenu.DesktopCleanerBackupsDirName;
        }

        #endregion

        #region native callbacks

        /// <summary>
        /// selectedItems is the enumerable captured by the click lambda, so it is enumerated when
        /// the click happens, not when the menu is built.
        /// </summary>
        private void MenuFilesFoldersToArchive(IEnumerable<string> selectedItems) {
            try {
                var backuper = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();
                backuper.ConsolidateSelectedItems(selectedItems, GetTargetName());
            }
            catch {
            }
        }

        private void MenuDesktopAllFiles(string folderPath) {
            try {
                var backuper = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();
                backuper.ConsolidateWhole(folderPath, GetTargetName());
            }
            catch {
            }
        }

        private void MenuDesktopByTimeAccessed(string folderPath) {
            try {
                // A free license always gets 14 days. A paid license reads AccessedDaysOld, and a
                // missing value also gives 14.
                var lastDaysAccessed = OptimizerLicense.IsPaid() ? OptimizerSettings.GetValue("DesktopCleaner", "AccessedDaysOld", 14) : 14;
                var backuper = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();
                backuper.ConsolidateByTime(TimeCategory.OldAccessed, lastDaysAccessed, folderPath, GetTargetName());
            }
            catch {
            }
        }

        private void MenuDesktopByTimeCreated(string folderPath) {
            try {
                var lastDaysCreated = OptimizerLicense.IsPaid() ? OptimizerSettings.GetValue("DesktopCleaner", "CreatedDaysOld", 14) : 14;
                var backuper = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();
                backuper.ConsolidateByTime(TimeCategory.OldCreated, lastDaysCreated, folderPath, GetTargetName());
            }
            catch {
            }
        }

        private void MenuDesktopByType(DesktopCleanerFileTypeCategory type, string folderPath) {
            try {
                // This static flag is set again before every run, so custom file types follow the
                // license state at click time.
                DesktopCleanerFileTypes.SupportCustomTypes = OptimizerLicense.IsPaid();
                var backuper = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();
                backuper.ConsolidateByExtension(type, folderPath, GetTargetName());
            }
            catch {
            }
        }

        private void MenuWhatIsThisFeature() {
            try {
                // The bare executable name is resolved next to this assembly and started with a
                // switch that asks it to show the feature description.
                ProcessHelper.StartFromAssemblyLocation("Dalrotia.Optimizer.UI.Application.exe", "-DesktopCleanerDescription");
            }
            catch {
            }
        }

        #endregion

        #region Menu strip builders

        /// <summary>
        /// Enabled is worked out once, when the menu is built. The desktop folder itself counts
        /// here, and disabling a parent item blocks the child items under it.
        /// </summary>
        private void CreateDesktopMenu(ToolStripMenuItem menuItem, string folderPath) {
            var onDesktop = ItemOnDesktop(folderPath, true);

            var allFilesMenuItem = new ToolStripMenuItem { Text = ShellContextMenu.MenuAllFiles, Enabled = onDesktop };
            allFilesMenuItem.Click += (sender, args) => { MenuDesktopAllFiles(folderPath); };
            menuItem.DropDownItems.Add(allFilesMenuItem);

            var byTimeAccessedMenuItem = new ToolStripMenuItem(ShellContextMenu.MenuByTimeAccessed);
            byTimeAccessedMenuItem.Click += (sender, args) => { MenuDesktopByTimeAccessed(folderPath); };
            var byTimeCreatedMenuItem = new ToolStripMenuItem(ShellContextMenu.MenuByTimeCreated);
            byTimeCreatedMenuItem.Click += (sender, args) => { MenuDesktopByTimeCreated(folderPath); };
            var byTimeMenuItem = new ToolStripMenuItem { Text = ShellContextMenu.MenuByTime, Enabled = onDesktop };
            byTimeMenuItem.DropDownItems.AddRange(new ToolStripItem[] { byTimeAccessedMenuItem, byTimeCreatedMenuItem });
            menuItem.DropDownItems.Add(byTimeMenuItem);

            var byTypeImagesMenuItem = new ToolStripMenuItem(ShellContextMenu.MenuByTypeImages);
            byTypeImagesMenuItem.Click += (sender, args) => { MenuDesktopByType(DesktopCleanerFileTypeCategory.Images, folderPath); };
            var byTypeDocumentsMenuItem = new ToolStripMenuItem(ShellContextMenu.MenuByTypeDocuments);
            byTypeDocumentsMenuItem.Click += (sender, args) => { MenuDesktopByType(DesktopCleanerFileTypeCategory.Documents, folderPath); };
            var byTypeMenuItem = new ToolStripMenuItem { Text = ShellContextMenu.MenuByType, Enabled = onDesktop };
            byTypeMenuItem.DropDownItems.AddRange(new ToolStripItem[] { byTypeImagesMenuItem, byTypeDocumentsMenuItem });
            menuItem.DropDownItems.Add(byTypeMenuItem);
        }

        /// <summary>
        /// The text uses the plural form when more than one item is selected. The item is enabled
        /// only if every selected item is under the desktop and none of them is the desktop folder
        /// itself.
        /// </summary>
        private void CreateFilesFoldersMenu(ToolStripMenuItem menuItem, IEnumerable<string> selectedItems) {
            var archiveItem = new ToolStripMenuItem {
                Text = selectedItems.Count() > 1 ? ShellContextMenu.MenuItemsToArchive : ShellContextMenu.MenuItemToArchive,
                Enabled = SelectedItemsOnDesktop(selectedItems, false)
            };

            archiveItem.Click += (sender, args) => { MenuFilesFoldersToArchive(selectedItems); };
            menuItem.DropDownItems.Add(archiveItem);
        }

        /// <summary>
        /// A missing value defaults to 1, so the menu stays on unless the setting exists and holds
        /// some other number.
        /// </summary>
        private bool IsContextMenuDisabled() {
            return OptimizerSettings.GetValue("DesktopCleaner", "ShellContextMenu", 1) != 1;
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// folderPath and selectedItems are ignored; only the switch and the origin decide.
        /// </summary>
        public bool CanShow(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems) {
            if (IsContextMenuDisabled())
                return false;

            return origin != ContextMenuServiceOrigin.Unknown;
        }

        public ToolStripMenuItem[] CreateMenu(ContextMenuServiceOrigin origin, string folderPath, IEnumerable<string> selectedItems) {
            // Returns null for Unknown, which CanShow has already filtered out.
            if (origin == ContextMenuServiceOrigin.Unknown)
                return null;

            var mainMenuItem = new ToolStripMenuItem {
                Text = ShellContextMenu.MenuDesktopCleaner,
                //To get translucency, use the System.Drawing.Image returned by the Icon.ToBitmap method. During rendering the icon is drawn transparently using the DrawIconUnstretched method.
                Image = new Icon(Properties.Resources.MainContextMenuIcon, SystemInformation.SmallIconSize).ToBitmap()
            };

            // Desktop gets the whole-desktop commands, while Directory and AllFiles both get the
            // archive item.
            switch (origin) {
                case ContextMenuServiceOrigin.Desktop:
                    CreateDesktopMenu(mainMenuItem, folderPath);
                    break;
                case ContextMenuServiceOrigin.Directory:
                case ContextMenuServiceOrigin.AllFiles:
                    CreateFilesFoldersMenu(mainMenuItem, selectedItems);
                    break;
            }

            var whatIsThisMenuItem = new ToolStripMenuItem() { Text = ShellContextMenu.MenuWhatIsThisFeature };
            whatIsThisMenuItem.Click += (sender, args) => { MenuWhatIsThisFeature(); };

            // Separator + fixed items on the bottom of the context menu
            mainMenuItem.DropDownItems.Add(new ToolStripSeparator());
            mainMenuItem.DropDownItems.Add(whatIsThisMenuItem);

            // The array always holds exactly one root item, with every command nested beneath it.
            return new[] { mainMenuItem };
        }

        #endregion
    }
}
