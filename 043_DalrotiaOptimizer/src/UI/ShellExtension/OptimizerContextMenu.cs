/*
 * Registers three COM shell context-menu handlers, one each for folders, all files and a folder's
 * background. Each handler only records its origin in its constructor. The menu strip, its lock
 * object and the list of menu services are static, so every handler instance in the process shares
 * them. The list holds just the desktop-cleaner service.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SharpShell.Attributes;
using Dalrotia.Optimizer.UI.ShellExtension.Services;

namespace Dalrotia.Optimizer.UI.ShellExtension {
    /// <summary>
    /// Class of the optimizer context menus.
    /// </summary>
    public class OptimizerContextMenu {
        public static ContextMenuStrip MenuStrip = new ContextMenuStrip();
        public static object MenuStripLock = new object();

        /// <summary>
        /// A service that is not in this list is never offered to any of the three handlers.
        /// </summary>
        public static List<IContextMenuService> MenuServices = new List<IContextMenuService> {
            new DesktopCleanerContextMenu()
        };

        [COMServerAssociationAttribute(AssociationType.Directory)]
        [ComVisible(true)]
        public class OptimizerFoldersMenu : OptimizerContextMenuExtension {
            public OptimizerFoldersMenu() {
                Origin = ContextMenuServiceOrigin.Directory;
            }
        }

        [COMServerAssociationAttribute(AssociationType.AllFiles)]
        [ComVisible(true)]
        public class OptimizerFilesMenu : OptimizerContextMenuExtension {
            public OptimizerFilesMenu() {
                Origin = ContextMenuServiceOrigin.AllFiles;
            }
        }

        /// <summary>
        /// The Directory\Background class is the empty area of a folder window or of the desktop,
        /// so this handler is tagged with the Desktop origin.
        /// </summary>
        [COMServerAssociationAttribute(AssociationType.Class, @"Directory\Background")]
        [ComVisible(true)]
        public class OptimizerDesktopMenu : OptimizerContextMenuExtension {
            public OptimizerDesktopMenu() {
                Origin = ContextMenuServiceOrigin.Desktop;
            }
        }
    }
}
