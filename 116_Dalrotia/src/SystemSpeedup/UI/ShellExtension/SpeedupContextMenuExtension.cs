/*
 * Base handler for the three registered menus. CanShowMenu asks the shared services whether any
 * one applies to this origin and selection. CreateMenu rebuilds the shared strip under its lock:
 * it first applies the configured UI language to the thread, then appends each service's items in
 * list order. Any exception is logged and results in no menu.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Services;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Utils;
using SharpShell.SharpContextMenu;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    public class SpeedupContextMenuExtension : SharpContextMenu
    {
        private string _currentCulture = string.Empty;

        /// <summary>
        /// Set by each subclass constructor; it stays at the enum's default value if a subclass
        /// does not set it.
        /// </summary>
        protected ContextMenuServiceOrigin Origin;

        private string GetSpeedupLanguage()
        {
            return SpeedupSettings.GetValue("General",
                "UILanguage",
                "en-US");
        }

        /// <summary>
        /// If the stored name is not a valid culture, the CultureInfo constructor throws and the
        /// thread keeps its previous cultures. _currentCulture has already been assigned by then
        /// and still holds the rejected name.
        /// </summary>
        protected void SetupLanguage()
        {
            try
            {
                _currentCulture = GetSpeedupLanguage();
                Thread.CurrentThread.CurrentCulture = new CultureInfo(_currentCulture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_currentCulture);
            }
            catch (Exception)
            {
            }
        }

        protected override bool CanShowMenu()
        {
            try
            {
                // Any stops at the first service that returns true, so later services are not
                // asked.
                return SpeedupContextMenu.MenuServices.Any(service =>
                    service.CanShow(Origin, FolderPath, SelectedItemPaths));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "Can't check CanShowMenu, error: " + ex.Message);
                return false;
            }
        }

        protected override System.Windows.Forms.ContextMenuStrip CreateMenu()
        {
            lock (SpeedupContextMenu.MenuStripLock)
            {
                try
                {
                    // The language is set before the services build their items so that their text
                    // follows the chosen culture.
                    SetupLanguage();
                    Log.Init("Speedup", "SystemSpeedup");

                    // The strip is static and shared; without clearing it, items from the previous
                    // request would pile up.
                    SpeedupContextMenu.MenuStrip.Items.Clear();

                    foreach (var service in SpeedupContextMenu.MenuServices)
                    {
                        var items = service.CreateMenu(Origin, FolderPath, SelectedItemPaths);
                        if (items != null)
                        {
                            //Add separator
                            if (SpeedupContextMenu.MenuStrip.Items.Count > 0)
                            {
                                SpeedupContextMenu.MenuStrip.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                            }

                            SpeedupContextMenu.MenuStrip.Items.AddRange(items);
                        }
                    }

                    return SpeedupContextMenu.MenuStrip;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Application, "Can't create Explorer menu, error: " + ex.Message);
                    // Returning null gives Explorer no menu for this request.
                    return null;
                }
            }
        }
    }
}
