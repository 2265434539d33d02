/*
 * Holds the static state shared by every shell menu handler in the process: one ContextMenuStrip,
 * a lock around rebuilding it, and the ordered list of services that supply its items. It also
 * declares three COM-visible handler classes. Each one is registered for one kind of Explorer
 * target and only sets the Origin that SystemSpeedupContextMenuExtension passes to the services.
 */
using Dalrotia.SystemSpeedup.UI.ShellExtension.Services;
using SharpShell.Attributes;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    public class SystemSpeedupContextMenu
    {
        private SystemSpeedupContextMenu()
        {
            MenuStrip.Name = "SystemSpeedup";
        }

        /// <summary>
        /// One instance. It would be better to create a context menu for each SystemSpeedup extension, 
        /// but the framework doesn't allow this (the items are not shown)
        /// </summary>
        public static ContextMenuStrip MenuStrip = new ContextMenuStrip();

        /// <summary>
        /// Lock para evitar retocar el mismo menú a la vez (escenario poco probable)
        /// </summary>
        public static object MenuStripLock = new object();

        /// <summary>
        /// The services are asked in this order, so it sets the order of the item groups, separated
        /// by separators, in the submenu.
        /// </summary>
        public static List<IContextMenuService> MenuServices = new List<IContextMenuService>() 
                                                                        { 
                                                                            new DesktopCleanerContextMenu(), 
                                                                            new FileSearchContextMenu(),
                                                                        };

        /// <summary>
        /// Registered for folder items, so services see Origin Directory when a folder is
        /// right-clicked.
        /// </summary>
        [ComVisible(true)]
        [COMServerAssociationAttribute(AssociationType.Directory)]
        public class SystemSpeedupFoldersMenu : SystemSpeedupContextMenuExtension
        {
            public SystemSpeedupFoldersMenu() : base()
            {
                Origin = ContextMenuServiceOrigin.Directory;
            }
        }

        /// <summary>
        /// Registered for every file type; services see Origin AllFiles.
        /// </summary>
        [ComVisible(true)]
        [COMServerAssociationAttribute(AssociationType.AllFiles)]
        public class SystemSpeedupFilesMenu : SystemSpeedupContextMenuExtension
        {
            public SystemSpeedupFilesMenu() : base()
            {
                Origin = ContextMenuServiceOrigin.AllFiles;
            }
        }

        /// <summary>
        /// Registered for the "Directory\Background" class, that is, a right-click on empty space
        /// in a folder window; services see Origin Desktop.
        /// </summary>
        [ComVisible(true)]
        [COMServerAssociationAttribute(AssociationType.Class, "Directory\\Background")]
        public class SystemSpeedupDesktopMenu : SystemSpeedupContextMenuExtension
        {
            public SystemSpeedupDesktopMenu() : base()
            {
                Origin = ContextMenuServiceOrigin.Desktop;
            }
        }
    }
}
