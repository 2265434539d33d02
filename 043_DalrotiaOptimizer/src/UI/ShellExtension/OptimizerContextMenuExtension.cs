/*
 * Explorer context-menu extension, registered through SharpShell for all files, directories and
 * folder backgrounds. It shows the menu when any registered menu service agrees to show it. On
 * each right click it applies the configured UI language to the thread, then rebuilds one shared
 * ToolStrip under a lock from the items each service returns. Origin, FolderPath and
 * SelectedItemPaths are passed unchanged to every service.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.ShellExtension.Services;
using Dalrotia.Optimizer.UI.ShellExtension.Utils;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace Dalrotia.Optimizer.UI.ShellExtension
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    [COMServerAssociation(AssociationType.Directory)]
    [COMServerAssociation(AssociationType.DirectoryBackground)]
    public class OptimizerContextMenuExtension : SharpContextMenu
    {
        /// <summary>
        /// Passed as-is to every service in both CanShowMenu and CreateMenu. Nothing in this class
        /// assigns it.
        /// </summary>
        protected ContextMenuServiceOrigin Origin;

        private string _currentCulture = string.Empty;

        private string GetSpeedupLanguage()
        {
            // en-US is passed as the default value for the UILanguage setting in the General
            // section.
            return OptimizerSettings.GetValue(
                "General",
                "UILanguage",
                "en-US");
        }

        protected void SetupLanguage()
        {
            try
            {
                // set UI locale in case explorer controls restarted (application support changing language)
                _currentCulture = GetSpeedupLanguage();
                // Sets both the formatting culture and the UI culture of the calling thread, so
                // resource lookups made while the services build their menus use the configured
                // language. An unknown culture name throws from the CultureInfo constructor before
                // any assignment, and the catch leaves the thread's cultures unchanged.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(_currentCulture);
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_currentCulture);
            }
            catch (Exception)
            {
            }
        }

        protected override bool CanShowMenu()
        {
            try
            {
                // Any stops at the first service that agrees. An exception from any service hides
                // the whole menu.
                return OptimizerContextMenu.MenuServices.Any(service => service.CanShow(Origin, FolderPath, SelectedItemPaths));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "Can't check CanShowMenu, error: " + ex.Message);
                return false;
            }
        }

        protected override ContextMenuStrip CreateMenu()
        {

            // Lock the shared menu strip to ensure thread synchronization
            // This will be called when a user right clicks
            lock (OptimizerContextMenu.MenuStripLock)
            {
                // The strip is one shared instance, so it is built under MenuStripLock and the
                // same object is returned each time. It is cleared first so that entries from an
                // earlier right click do not remain.
                try
                {
                    // setup language
                    SetupLanguage();

                    // build the context menu from the selected items
                    if (OptimizerSettings.GetValue("Logging", "Complete", 0) != 0)
                    {
                        Log.Init("Optimizer", "Optimizer",true);
                    }

                    // Clean root menu from old entries
                    OptimizerContextMenu.MenuStrip.Items.Clear();

                    // Add new stuff
                    foreach (var service in OptimizerContextMenu.MenuServices)
                    {
                        var menu = service.CreateMenu(Origin, FolderPath, SelectedItemPaths);
                        if (menu != null)
                        {
                            // A separator is added only when earlier items exist, so there is no
                            // leading separator. Example: service A gives two items, B returns
                            // null and C gives one, producing A1, A2, separator, C1.
                            if (OptimizerContextMenu.MenuStrip.Items.Count > 0)
                            {
                                // Add a separator
                                OptimizerContextMenu.MenuStrip.Items.Add(new ToolStripSeparator());
                            }
                            // Add the new menu
                            OptimizerContextMenu.MenuStrip.Items.AddRange(menu);
                        }
                    }
                    return OptimizerContextMenu.MenuStrip;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Application, "Can't create Explorer menu, error: " + ex.Message);
                    // A failure in any single service yields no menu at all instead of the partly
                    // built strip.
                    return null;
                }
            }
        }
    }
}
