using System;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ContextMenuEntry
    {
        /// <summary>
        /// NotSet is the default value, so an entry whose check state is never assigned counts as
        /// neither checked nor unchecked.
        /// </summary>
        public enum CheckState
        {
            NotSet,
            Checked,
            NotChecked,
            NoCheck = NotSet,
            Unchecked = NotChecked
        }

        public ContextMenuEntry()
        {
            // SubMenuEntries has a private setter, so this constructor is the only place the list
            // is made; callers add sub-entries to it rather than replacing it, and it is never
            // null on a freshly built entry.
            SubMenuEntries = new List<ContextMenuEntry>();
        }

        /// <summary>
        /// Title should contain the title of the menu entry that will be shown
        /// Title can contain translation keys
        /// Pattern "$Translation(Acp.Base.CloseButton)"
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// This is the name that will be passed to the extem.
        /// Extem will get a "onContextMenuCommand(string name) function or somethink like this:
        /// e.g.:
        /// <script src="Devices_Service.js"></script>
        /// <script>
        ///    function onContextMenuCommand(contextMenuEntryName) {
        ///        deviceManager.onContextMenuCommand(contextMenuEntryName);
        ///    }
        /// </script>
        /// Name can contain translation keys.
        /// Pattern "$Translation(Acp.Base.CloseButton)"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name of the App that should called Eventhandler
        /// All App names can be find in the Registry under
        /// LocalMachine.Software.Dalrotia.Oss.Oe.Applications
        /// 
        /// In addition this has to be an Apps that handles this service interface for extems
        /// Every other App will NOT Receive the EventHandler Update.
        /// e.g. Device is Webshell... is the App name.
        /// </summary>
        public virtual string App { get; set; }

        /// <summary>
        /// This Command gets sent to Extem. 
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// This event should be handelt in the app that has called "AddContextMenuEntry()"
        /// </summary>
        public EventHandler EventHandler { get; set; }

        /// <summary>
        /// Can be checked or not checked or not set
        /// </summary>
        public CheckState ContextMenuCheckState { get; set; }

        /// <summary>
        /// Title of the entry can be rendered bold
        /// </summary>
        public bool BoldTitle { get; set; }

        /// <summary>
        /// This is the list of context menu that added
        /// under this context-menu-item. (Used for build up
        /// a SubMenu)
        /// </summary>
        public List<ContextMenuEntry> SubMenuEntries { get; private set; } 
    }
}
