namespace Dalrotia.OE.Systray
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.Systray.Properties;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// The context menu provider to show the login menu.
    /// </summary>
    public class UserLoginContextMenuProvider : IContextMenuEntryProvider
    {
        private readonly IList<ContextMenuEntry> contextMenuItems;

        private readonly IBackendConnectionStateProvider backendConnectionStateProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLoginContextMenuProvider"/> class.
        /// </summary>
        /// <param name="backendConnectionStateProvider">The backend connection state.</param>
        /// <param name="userLoginContextMenuFactory">Creates the login entry.</param>
        public UserLoginContextMenuProvider(IBackendConnectionStateProvider backendConnectionStateProvider, IUserLoginContextMenuFactory userLoginContextMenuFactory)
        {
            this.backendConnectionStateProvider = backendConnectionStateProvider;
            // The list is built once; the getter returns either this same instance or a new empty
            // list.
            this.contextMenuItems = new List<ContextMenuEntry>
            {
                new ContextMenuEntry
                    {
                        Title = ResourcesEvreBexSystray.menuLoginToOE,
                        Name = "menuLoginToOE",
                        EventHandler = userLoginContextMenuFactory.Get().EventHandler
                    }
            };
        }

        /// <summary>
        /// Gets the context menu items.
        /// </summary>
        public IList<ContextMenuEntry> ContextMenuItems
        {
            get
            {
                // The login entry appears only while there is a backend connection; otherwise the
                // menu gets no entries.
                if (this.backendConnectionStateProvider.ConnectionState == ConnectionState.Connected)
                {
                    return this.contextMenuItems;
                }

                return new List<ContextMenuEntry>();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show separator after the own items.
        /// </summary>
        /// <value>
        /// <c>true</c> if should show separator; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSeparator
        {
            get
            {
                return true;
            }
        }
    }
}
