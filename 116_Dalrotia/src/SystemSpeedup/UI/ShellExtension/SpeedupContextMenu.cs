/*
 * Registers three Explorer context-menu extensions through SharpShell COM association attributes:
 * one for folders, one for any file, and one for a folder's background. Each subclass only records
 * which origin it serves. All three share one static menu strip, a lock object that guards it, and
 * a fixed, ordered list of menu services that the base extension asks in turn.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Services;
using SharpShell.Attributes;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    ///The Speedup Context Menu extension
    public class SpeedupContextMenu
    {
        #region Registered Context Menus
        /// <summary>
        /// Each nested class is a separate COM server, so Explorer creates them independently, yet
        /// they all fill the same static MenuStrip.
        /// </summary>
        [COMServerAssociation(AssociationType.Directory)]
        [ComVisible(true)]
        public class SystemSpeedupFoldersMenu : SpeedupContextMenuExtension
        {
            public SystemSpeedupFoldersMenu()
            {
                Origin = ContextMenuServiceOrigin.Directory;
            }
        }

        [COMServerAssociation(AssociationType.AllFiles)]
        [ComVisible(true)]
        public class SystemSpeedupFilesMenu : SpeedupContextMenuExtension
        {
            public SystemSpeedupFilesMenu()
            {
                Origin = ContextMenuServiceOrigin.AllFiles;
            }
        }

        [COMServerAssociation(AssociationType.Class, "Directory\\Background")]
        [ComVisible(true)]
        public class SystemSpeedupDesktopMenu : SpeedupContextMenuExtension
        {
            public SystemSpeedupDesktopMenu()
            {
                Origin = ContextMenuServiceOrigin.Desktop;
            }
        }
        #endregion

        #region Context Menus

        /// <summary>
        /// One strip is reused for every menu request, so callers must rebuild it while holding
        /// MenuStripLock.
        /// </summary>
        public static System.Windows.Forms.ContextMenuStrip MenuStrip = new System.Windows.Forms.ContextMenuStrip();
        /// <summary>
        /// Serialises the Clear-and-refill of MenuStrip when several extension instances build
        /// menus at once.
        /// </summary>
        public static object MenuStripLock = new object();

        /// <summary>
        /// The list order sets the order of the menu sections; DesktopCleanerContextMenu's items
        /// come before FileSearchContextMenu's.
        /// </summary>
        public static List<IContextMenuService> MenuServices = new List<IContextMenuService>()
        {
            new DesktopCleanerContextMenu(),
            new FileSearchContextMenu(),
        };
        #endregion
    }
}
