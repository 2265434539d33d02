/*
 * Supplies the tray's single "log in" context menu entry and handles its click. The entry is built
 * lazily on the first Get and the same instance is returned on every later call. Clicking it opens
 * the "login" web accessor that the constructor fetched from the factory, and any failure there is
 * logged rather than thrown to the menu.
 */
using System;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Properties = Dalrotia.OE.Systray.Properties;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// The create context menus class.
    /// </summary>
    public class UserLoginContextMenuFactory : IUserLoginContextMenuFactory
    {
        private readonly IConnectWebAccessor loginUrlsHandler;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        
        private readonly WinCore.Lazy<ContextMenuEntry> contextMenuEntry;

        public UserLoginContextMenuFactory(IConnectWebAccessorFactory connectWebAccessorFactory)
        {
            loginUrlsHandler = connectWebAccessorFactory.GetAccessor("login");
            // Wrapping CreateNew in a lazy value means the resource title is read once, on the
            // first Get, not in the constructor.
            contextMenuEntry = new WinCore.Lazy<ContextMenuEntry>(CreateNew);
        }

        public ContextMenuEntry Get()
        {
            return contextMenuEntry.Value;
        }

        private void OnLoginMenuItemClick(object sender, EventArgs e)
        {   
            try
            {
                // Passes null to Open, so the accessor decides which login page to open.
                loginUrlsHandler.Open(null);
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps a failing browser launch from escaping the menu
                // click handler.
                logger.Value.Error(ex, "Could not open dashboard login page.");
            }
        }

        private ContextMenuEntry CreateNew()
        {
            return new ContextMenuEntry
            {
                Title = Properties.ResourcesEvreBexSystray.menuLoginToOE,
                Name = "menuLoginToOE",
                App = "launcher",
                Command = "Login",
                EventHandler = OnLoginMenuItemClick
            };
        }
    }
}
