/*
 * Builds the five system tool entries: registry defragmentation, context menu manager, drivers,
 * service manager and process manager. Each entry's command forwards a command-line switch and an
 * event section name to ExecuteExternalTool on the object registered as "ToolsViewModel". Every
 * entry asks that method to check the license first.
 */
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SystemToolsViewModel : ViewModel
    {
        /// <summary>
        /// Key for the base class indexer slot that stores the entry list.
        /// </summary>
        private enum _collections
        {
            ToolsPageInfos
        }

        #region Binding properties

        public dynamic Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #endregion

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Runs after the base hook. The entries are created once, and their commands touch the
            // container only when executed.
            CreateToolsPageInfos();
        }

        #region External tool launchers

        /// <summary>
        /// Unlike the backup page version, this method has no checkFeature parameter. It always
        /// passes true, so every entry here is license-gated.
        /// </summary>
        void ExecuteExternalTool(string cmdParameter, string mixpanelSection)
        {
            // Resolved by name and invoked dynamically. When Resolve yields null, the click does
            // nothing.
            dynamic toolsViewModel = Container.Resolve<object>("ToolsViewModel");
            if (toolsViewModel != null)
            {
                // For example, Drivers ends up calling
                // ToolsViewModel.ExecuteExternalTool("-Drivers", "tools drivers", true).
                // Unlicensed users get the upgrade message; everyone else gets the screen event
                // and the tools executable started with -Drivers.
                toolsViewModel.ExecuteExternalTool(cmdParameter, mixpanelSection, true);
            }
        }

        #endregion

        #region Create ToolsPage items

        void CreateToolsPageInfos()
        {
            this[_collections.ToolsPageInfos] = new ObservableCollection<ToolsPageInfo>
                {
                    new ToolsPageInfo 
                    { 
                        Name = Localization.RegistryDefragmentation, 
                        Description = Localization.RegistryDefragmentationText,
                        Image = "\uE030",
                        Command = GetCommand( "RegistryDefragmentation", () => ExecuteExternalTool("-RegDefrag", "Dalrotia.SystemSpeedUp.Tools.exe")),
                    },
                    new ToolsPageInfo 
                    { 
                        Name = Localization.ContextMenuManager, 
                        Description = Localization.ContextMenuManagerText,
                        Image = "\uE030",
                        Command = GetCommand( "ContextMenuManager", () => ExecuteExternalTool("-ContextMenu", "tools context menu manager")),
                    },
                    new ToolsPageInfo 
                    { 
                        Name = Localization.Drivers, 
                        Description = Localization.DriversText,
                        Image = "\uE030",
                        Command = GetCommand( "Drivers", () => ExecuteExternalTool("-Drivers", "tools drivers")),
                    },
                   new ToolsPageInfo 
                    { 
                        Name = Localization.ServiceManager,
                        Description = Localization.ServiceManagerText,
                        Image = "\uE030",
                        Command = GetCommand( "ServiceManager", () => ExecuteExternalTool("-ServiceManager", "tools service manager")),
                    },
                   new ToolsPageInfo 
                    { 
                        Name = Localization.ProcessManager, 
                        Description = Localization.ProcessManagerText,
                        Image = "\uE030",
                        Command = GetCommand( "ProcessManager", () => ExecuteExternalTool("-ProcessManager", "tools process manager")),
                    },               
                };
        }

        #endregion

    }
}
