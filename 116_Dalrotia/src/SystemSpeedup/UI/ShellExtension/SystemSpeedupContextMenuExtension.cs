/*
 * Base SharpShell context-menu handler behind the three registered classes. Explorer asks
 * CanShowMenu first, and the menu appears when any service accepts the Origin and the selection.
 * CreateMenu then, while holding the shared lock, applies the UI language from the registry,
 * starts logging if that is enabled, clears the shared strip and rebuilds one top-level item. Its
 * dropdown holds each service's items, with separators between groups. An exception in either step
 * is logged, and the handler then reports false or returns null.
 */
using Dalrotia.SystemSpeedup.UI.ShellExtension.Services;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Utils;
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    public class SystemSpeedupContextMenuExtension : SharpShell.SharpContextMenu.SharpContextMenu
    {
        protected ContextMenuServiceOrigin Origin;
        /// <summary>
        /// Holds the last language name read from settings; "en-US" when none is stored.
        /// </summary>
        private string _currentCulture = string.Empty;

        private string GetSpeedupLanguage()
        {
            return Dalrotia.SystemSpeedup.UI.ShellExtension.Utils.ProductSettings.GetValue("General", "UILanguage", "en-US");
        }

        protected void SetupLanguage()
        {
            try
            {
                _currentCulture = GetSpeedupLanguage();
                // CultureInfo throws for a name it does not know before either property is
                // assigned, so the empty catch leaves both thread cultures as they were.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(_currentCulture); // need to convert string into culture info
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_currentCulture); // need to convert string into culture info
            }
            catch { }
        }

        protected override bool CanShowMenu()
        {
            try
            {
                // Any stops at the first service that accepts, and the later services are not
                // asked.
                return SystemSpeedupContextMenu.MenuServices.Any(service => service.CanShow(Origin, FolderPath, SelectedItemPaths));
            }
            catch (Exception exc)
            {
                Log.Error(LogModule.Application, "Can't check CanShowMenu, error: " + exc.Message);
                return false;
            }
        }

        protected override ContextMenuStrip CreateMenu()
        {
            // The strip is one static object used by every handler instance, so building it
            // happens under the lock.
            lock (SystemSpeedupContextMenu.MenuStripLock)
            {
                try
                {
                    SetupLanguage();
                    // Logging starts only when Logging\Complete holds a non-zero value; an absent
                    // value reads as the default 0.
                    if (ProductSettings.GetValue("Logging","Complete",0) != 0) { Log.Init("Speedup", "SystemSpeedup"); }
                    // Clears the previous build's top-level items; the new top-level item is added
                    // below.
                    SystemSpeedupContextMenu.MenuStrip.Items.Clear();

                    ToolStripMenuItem SpeedupMenuItem = new ToolStripMenuItem();
                    SpeedupMenuItem.Text = Text.ShellContextMenu.MenuQuaneTo;
                    SpeedupMenuItem.Image = new Icon(Dalrotia.SystemSpeedup.UI.ShellExtension.Properties.Resources.MainContextMenuIcon, SystemInformation.SmallIconSize).ToBitmap();
                    SpeedupMenuItem.Name = "SystemSpeedupContextMenu";

                    SystemSpeedupContextMenu.MenuStrip.Items.Add(SpeedupMenuItem);

                    foreach (var service in SystemSpeedupContextMenu.MenuServices)
                    {
                        var MenuItems = service.CreateMenu(Origin, FolderPath, SelectedItemPaths);
                            if (MenuItems != null)
                            {
                                // A separator goes in only before a group when items are already
                                // present. With services giving A1, A2 and B1, the dropdown is A1,
                                // A2, separator, B1.
                                if (SpeedupMenuItem.DropDownItems.Count > 0)
                                {
                                    SpeedupMenuItem.DropDownItems.Add(new ToolStripSeparator());
                                }
                                SpeedupMenuItem.DropDownItems.AddRange(MenuItems);
                            }
                    }
                    return SystemSpeedupContextMenu.MenuStrip;
                }
                catch (Exception exc)
                {
                    Log.Error(LogModule.Application, "Can't create Explorer menu, error: " + exc.Message);
                    return null;
                }
            }
        }
    }
}
