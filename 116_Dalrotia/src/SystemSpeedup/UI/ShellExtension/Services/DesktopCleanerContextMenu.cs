/*
 * Builds the Desktop Cleaner entry for a shell context menu and runs the chosen cleanup when one
 * of its items is clicked. CanShow checks the ShellContextMenu setting and the origin. CreateMenu
 * then builds a single top-level item whose submenu depends on the origin: one archive action for
 * selected files or folders, or whole, by-time and by-type actions for a desktop folder, followed
 * by a separator and a help entry. The cleanup actions are enabled only when their paths resolve
 * under the user's Desktop folder. Each click handler creates a new DesktopCleaner, reads
 * paid-only settings through ProductLicense and catches every exception, so a failing action ends
 * silently inside the shell.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.DesktopCleaner;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Properties;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Text;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Services
{
    public class DesktopCleanerContextMenu : IContextMenuService
    {
        /// <summary>
        /// An empty selection returns false, because All on no items would be true; otherwise every
        /// item must pass ItemOnDesktop.
        /// </summary>
        private bool SelectedItemsOnDesktop(IEnumerable<string> selectedItems, bool allowDesktopRoot)
        {
            return selectedItems.Any() && selectedItems.All(item => ItemOnDesktop(item, allowDesktopRoot));
        }

        /// <summary>
        /// When allowDesktopRoot is false, the Desktop folder itself is rejected, so only entries
        /// inside it qualify. That equality test uses the item as given, while the final prefix
        /// test uses the item resolved by Path.GetFullPath.
        /// </summary>
        private bool ItemOnDesktop(string item, bool allowDesktopRoot)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                return false;
            }
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (!allowDesktopRoot && item.Equals(desktopPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return Path.GetFullPath(item).StartsWith(desktopPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A custom backup folder name is used only for paid licences whose CustomBackupFolder
        /// setting is exactly 1; every other case gets the default name.
        /// </summary>
        private string GetTargetName()
        {
            int customNameEnabled = (ProductLicense.IsPaid() ? ProductSettings.GetValue("DesktopCleaner", "CustomBackupFolder", 0) : 0);
            if (customNameEnabled == 1)
            {
                string targetName = ProductSettings.GetValue("DesktopCleaner", "CustomBackupFolderName", ShellContextMenu.DesktopCleanerBackupsDirName);
                // Blank names, or names holding characters that are invalid in file names, fall
                // back to the default; for example, "Old:Files" contains ':' and yields the
                // default name.
                if (!string.IsNullOrWhiteSpace(targetName) && targetName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    return targetName;
                }
            }
            return ShellContextMenu.DesktopCleanerBackupsDirName;
        }

        /// <summary>
        /// Moves the selected items into the backup folder named by GetTargetName. Any exception is
        /// swallowed, so a failed click changes nothing visible.
        /// </summary>
        private void MenuFilesFoldersToArchive(IEnumerable<string> selectedItems)
        {
            try
            {
                var desktopCleaner = new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner();
                desktopCleaner.ConsolidateSelectedItems(selectedItems, GetTargetName());
            }
            catch (Exception)
            {
            }
        }

        private void MenuDesktopAllFiles(string folderPath)
        {
            try
            {
                var desktopCleaner = new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner();
                desktopCleaner.ConsolidateWhole(folderPath, GetTargetName());
            }
            catch (Exception)
            {
            }
        }

        private void MenuDesktopByTimeAccessed(string folderPath)
        {
            try
            {
                // Free licences always use 14 days; paid licences read AccessedDaysOld, which also
                // defaults to 14.
                int daysOld = (ProductLicense.IsPaid()
                    ? ProductSettings.GetValue("DesktopCleaner", "AccessedDaysOld", 14)
                    : 14);

                var desktopCleaner = new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner();
                desktopCleaner.ConsolidateByTime(TimeCategory.OldAccessed, daysOld, folderPath, GetTargetName());
            }
            catch (Exception)
            {
            }
        }

        private void MenuDesktopByTimeCreated(string folderPath)
        {
            try
            {
                // Mirrors the accessed-time action, but reads CreatedDaysOld and passes
                // TimeCategory.OldCreated.
                int daysOld = (ProductLicense.IsPaid()
                    ? ProductSettings.GetValue("DesktopCleaner", "CreatedDaysOld", 14)
                    : 14);

                var desktopCleaner = new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner();
                desktopCleaner.ConsolidateByTime(TimeCategory.OldCreated, daysOld, folderPath, GetTargetName());
            }
            catch (Exception)
            {
            }
        }

        private void MenuDesktopByType(DesktopCleanerFileTypeCategory type, string folderPath)
        {
            try
            {
                // SupportCustomTypes is a static flag, so it is set again on every click to match
                // the current licence before the extensions are grouped.
                DesktopCleanerFileTypes.SupportCustomTypes = ProductLicense.IsPaid();

                var desktopCleaner = new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner();
                desktopCleaner.ConsolidateByExtension(type, folderPath, GetTargetName());
            }
            catch (Exception)
            {
                // nop
            }
        }

        private void MenuWhatIsThisFeature()
        {
            try
            {
                // Starts the main application from this assembly's folder with the switch that
                // opens the Desktop Cleaner description.
                ProcessHelper.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", "-DesktopCleanerDescription");
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Adds three entries: all files, a by-time submenu (accessed or created) and a by-type
        /// submenu (images or documents). The enabled flag is set only on these three top entries;
        /// the nested entries carry no flag of their own and are reached through their parent.
        /// </summary>
        private void CreateDesktopMenu(ToolStripMenuItem menuItem, string folderPath)
        {
            // allowDesktopRoot is true here, so invoking the menu on the Desktop folder itself
            // enables the actions.
            bool itemOnDesktop = ItemOnDesktop(folderPath, true);

            var mnuAllFiles = new ToolStripMenuItem(ShellContextMenu.MenuAllFiles, null)
            {
                Enabled = itemOnDesktop
            };

            mnuAllFiles.Click += delegate (object sender, EventArgs args)
            {
                MenuDesktopAllFiles(folderPath);
            };

            // Desktop menu 
            menuItem.DropDownItems.Add(mnuAllFiles);
            var mnuTimeAccesed = new ToolStripMenuItem(ShellContextMenu.MenuByTimeAccessed);
            mnuTimeAccesed.Click += delegate (object sender, EventArgs args)
            {
                MenuDesktopByTimeAccessed(folderPath);
            };

            var mnuTimeCreated = new ToolStripMenuItem(ShellContextMenu.MenuByTimeCreated);
            mnuTimeCreated.Click += delegate (object sender, EventArgs args)
            {
                MenuDesktopByTimeCreated(folderPath);
            };

            var mnuTime = new ToolStripMenuItem(ShellContextMenu.MenuByTime) { Enabled = itemOnDesktop };
            mnuTime.DropDownItems.AddRange(new ToolStripItem[]
                {
                    mnuTimeAccesed,
                    mnuTimeCreated
                });

            menuItem.DropDownItems.Add(mnuTime);
            var mnuTimeImages = new ToolStripMenuItem(ShellContextMenu.MenuByTypeImages);
            mnuTimeImages.Click += delegate (object sender, EventArgs args)
            {
                MenuDesktopByType(DesktopCleanerFileTypeCategory.Images, folderPath);
            };

            var mnuTypeDocs = new ToolStripMenuItem(ShellContextMenu.MenuByTypeDocuments);
            mnuTypeDocs.Click += delegate (object sender, EventArgs args)
            {
                MenuDesktopByType(DesktopCleanerFileTypeCategory.Documents, folderPath);
            };

            var mnuType = new ToolStripMenuItem(ShellContextMenu.MenuByType) { Enabled = itemOnDesktop };
            mnuType.DropDownItems.AddRange(new ToolStripItem[]
                {
                    mnuTimeImages,
                    mnuTypeDocs
                });

            menuItem.DropDownItems.Add(mnuType);
        }

        /// <summary>
        /// The label switches to the plural text when more than one item is selected. The entry is
        /// enabled only when every item lies strictly inside the Desktop, with the root excluded.
        /// The click closure captures selectedItems and enumerates it again when clicked.
        /// </summary>
        private void CreateFilesFoldersMenu(ToolStripMenuItem menuItem, IEnumerable<string> selectedItems)
        {
            // Files and folder menu 
            var mnuMenuItemsToArchive = new ToolStripMenuItem(
                selectedItems.Count() > 1 ? ShellContextMenu.MenuItemsToArchive : ShellContextMenu.MenuItemToArchive)
            {
                Enabled = SelectedItemsOnDesktop(selectedItems, false)
            };

            mnuMenuItemsToArchive.Click += delegate (object sender, EventArgs args)
            {
                MenuFilesFoldersToArchive(selectedItems);
            };

            menuItem.DropDownItems.Add(mnuMenuItemsToArchive);
        }

        /// <summary>
        /// The setting defaults to 1, which shows the menu; any other stored value hides it.
        /// </summary>
        private bool IsContextMenuDisabled()
        {
            return ProductSettings.GetValue("DesktopCleaner", "ShellContextMenu", 1) != 1;
        }

        /// <summary>
        /// Only the setting and the origin decide visibility; folderPath and selectedItems are not
        /// examined here.
        /// </summary>
        public bool CanShow(ContextMenuServiceOrigin origin, string folderPath,
            IEnumerable<string> selectedItems)
        {
            if (IsContextMenuDisabled())
            {
                return false;
            }
            return origin != ContextMenuServiceOrigin.Unknown;
        }

        public ToolStripMenuItem[] CreateMenu(ContextMenuServiceOrigin origin, string folderPath,
            IEnumerable<string> selectedItems)
        {
            // Returns null for Unknown, the same origin that CanShow rejects.
            if (origin == ContextMenuServiceOrigin.Unknown)
            {
                return null;
            }
            // The resource icon is loaded at the system small-icon size and then converted to a
            // bitmap for the menu item image.
            Icon hiddenDesktopCleanerIcon = new Icon(Resources.MainContextMenuIcon, SystemInformation.SmallIconSize);
            var mnuDesktopCleaner = new ToolStripMenuItem(ShellContextMenu.MenuDesktopCleaner, hiddenDesktopCleanerIcon.ToBitmap())
            {
                Name = "DesktopCleanerContextMenu"
            };

            // AllFiles and Directory share the files-and-folders submenu. Any other origin gets no
            // action entries, only the separator and the help entry added below.
            switch (origin)
            {
                case ContextMenuServiceOrigin.AllFiles:
                case ContextMenuServiceOrigin.Directory:
                    CreateFilesFoldersMenu(mnuDesktopCleaner, selectedItems);
                    break;

                case ContextMenuServiceOrigin.Desktop:
                    CreateDesktopMenu(mnuDesktopCleaner, folderPath);
                    break;
            }

            var mnuWhatIsThisFeature = new ToolStripMenuItem(ShellContextMenu.MenuWhatIsThisFeature, null);
            mnuWhatIsThisFeature.Click += delegate (object sender, EventArgs args)
            {
                MenuWhatIsThisFeature();
            };

            // Common menus
            mnuDesktopCleaner.DropDownItems.Add(new ToolStripSeparator());
            // The help entry is added for every origin and is never disabled.
            mnuDesktopCleaner.DropDownItems.Add(mnuWhatIsThisFeature);

            return new ToolStripMenuItem[] { mnuDesktopCleaner };
        }
    }
}
