/*
 * Builds the list of file tools for the file tools page once the container is set. Each entry
 * carries a localized name and description, an icon string and a command. Four entries launch an
 * external tool through the shared ToolsViewModel, passing a command-line switch and an analytics
 * section name. The shredder entry instead asks ToolsViewModel to show a named view.
 * ToolsViewModel is resolved by name on each click rather than held.
 */
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using ViewModel = Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class FileToolsViewModel : ViewModel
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
        /// Forwards the switch, for example -SameFileScanner, and the analytics section to
        /// ToolsViewModel, always passing true as the third argument. A null resolution makes the
        /// click do nothing.
        /// </summary>
        private void ExecuteExternalTool(string cmdParameter, string mixpanelSection)
        {
            ToolsViewModel toolsViewModel = (ToolsViewModel)Container.Resolve<object>("ToolsViewModel");

            if(toolsViewModel != null)
                toolsViewModel.ExecuteExternalTool(cmdParameter, mixpanelSection, true);
        }


        /// <summary>
        /// Asks ToolsViewModel to show a named view, here FileShredderMain, along with the
        /// analytics section.
        /// </summary>
        private void ShowTool(string view, string mixpanelSection)
        {
            ToolsViewModel toolsViewModel = (ToolsViewModel)Container.Resolve<object>("ToolsViewModel");

            if (toolsViewModel != null)
                toolsViewModel.ShowTool(view, mixpanelSection);
        }

        /// <summary>
        /// Its single member is the indexer key under which the tool list is stored.
        /// </summary>
        enum _collections { ToolsPageInfos }

        private void CreateToolsPageInfos()
        {
            // The entries appear in this order. Each command is registered with GetCommand under
            // its own name, such as DuplicateFinder.
            this[_collections.ToolsPageInfos] = new ObservableCollection<ToolsPageInfo>()
            {
                new ToolsPageInfo()
                {
                    Name = Localization.DuplicateFinder,
                    Description = Localization.DuplicateFinderText,
                    Image = "\uE034",
                    Command = GetCommand("DuplicateFinder", () => ExecuteExternalTool("-SameFileScanner", "tools duplicate files"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.FindZeroByteFiles,
                    Description = Localization.FindZeroByteFilesText,
                    Image = "\uE029",
                    Command = GetCommand("FindZeroByteFiles", () => ExecuteExternalTool("-ZeroFileFinder", "tools zero byte files"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.FileEncryptionOrDecryption,
                    Description = Localization.FileEncryptionOrDecryptionText,
                    Image = "\uE033",
                    Command = GetCommand("FileEncryptionOrDecryption", () => ExecuteExternalTool("-Encryption", "tools encrypt decrypt"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.CopyFiles,
                    Description = Localization.CopyFilesText,
                    Image = "\uE034",
                    Command = GetCommand("CopyFiles", () => ExecuteExternalTool("-Copy", "tools copy files"))
                },
                new ToolsPageInfo()
                {
                    Name = Localization.Shredder,
                    Description = Localization.ShredderText,
                    Image = "\uE029",
                    Command = GetCommand("FileShredder", () => ShowTool("FileShredderMain", "tools file shredder"))
                }
            };
        }
    }
}
