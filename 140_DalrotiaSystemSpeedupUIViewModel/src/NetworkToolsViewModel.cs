/*
 * Builds the network tools list once the container is set. It has three entries, each with a
 * localized name and description, the same icon string and a command that launches an external
 * tool through the shared ToolsViewModel. Each command passes a tool switch such as -NetworkLSP
 * and an analytics section name. ToolsViewModel is resolved by name on each click.
 */
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using ViewModel = Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class NetworkToolsViewModel : ViewModel
    {
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Runs after the container is assigned, so the command handlers can resolve ToolsViewModel
        /// from it when they are clicked.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            CreateToolsPageInfos();
        }

        /// <summary>
        /// Casts the named resolution to ToolsViewModel. A null result makes the click do nothing;
        /// otherwise true is passed as the third argument.
        /// </summary>
        private void ExecuteExternalTool(string cmdParameter, string mixpanelSection)
        {
            ToolsViewModel toolsViewModel = (ToolsViewModel)Container.Resolve<object>("ToolsViewModel");

            if(toolsViewModel != null)
                toolsViewModel.ExecuteExternalTool(cmdParameter, mixpanelSection, true);
        }
        
        /// <summary>
        /// Its single member is the indexer key under which the tool list is stored.
        /// </summary>
        enum _collections { ToolsPageInfos }

        private void CreateToolsPageInfos()
        {
            // The entries appear in this order. Each command is registered with GetCommand under
            // its own name, such as RepairNetworkLSP.
            this[_collections.ToolsPageInfos] = new ObservableCollection<ToolsPageInfo>()
            {
                new ToolsPageInfo()
                {
                    Name = Localization.RepairNetworkLSP,
                    Description = Localization.RepairNetworkLSPText,
                    Image = "\uE031",
                    Command = GetCommand("RepairNetworkLSP", () => ExecuteExternalTool("-NetworkLSP", "tools repair network"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.InternetExplorerManager,
                    Description = Localization.InternetExplorerManagerText,
                    Image = "\uE031",
                    Command = GetCommand("InternetExplorerManager", () => ExecuteExternalTool("-IEManager", "tools internet explorer manager"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.NetworkManager,
                    Description = Localization.NetworkManagerText,
                    Image = "\uE031",
                    Command = GetCommand("NetworkManager", () => ExecuteExternalTool("-NetworkManager", "tools network manager"))
                }

            };
        }
    }
}
