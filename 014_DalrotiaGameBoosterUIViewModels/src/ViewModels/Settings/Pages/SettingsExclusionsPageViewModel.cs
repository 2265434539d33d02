// The settings window's Exclusions page (SettingsViewModel's "SettingsExclusionsPage" tab; the first commit
// has no view model for it): lists the processes the boost leaves running, adds one of the running processes that
// are not in the list, removes one, through the host's IProcessExclusionService.
namespace Dalrotia.GameBooster.UI.ViewModels.ViewModels.Settings.Pages
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.Infrastructure.Presentation;

    using Microsoft.Practices.Unity;

    public class SettingsExclusionsPageViewModel : ViewModel, IViewModelEvents
    {
        [Dependency]
        public IProcessExclusionService ProcessExclusionService { get; set; }

        /// <summary>The excluded processes the user sees (hidden rows are the product's own).</summary>
        public ObservableCollection<ProcessInfo> ExcludedProcesses { get; } = new ObservableCollection<ProcessInfo>();

        /// <summary>The running processes that may be added.</summary>
        public ObservableCollection<string> Processes { get; } = new ObservableCollection<string>();

        public string SelectedProcess { get; set; }

        public ProcessInfo SelectedExcludedProcess { get; set; }

        public ICommand AddCommand { get { return GetCommand("AddCommand", () => Change(SelectedProcess != null, () => ProcessExclusionService.AddProcessToExclusion(new ProcessInfo { Name = SelectedProcess }))); } }

        public ICommand RemoveCommand { get { return GetCommand("RemoveCommand", () => Change(SelectedExcludedProcess != null, () => ProcessExclusionService.RemoveProcessFromExclusion(SelectedExcludedProcess))); } }

        public ICommand RefreshCommand { get { return GetCommand("RefreshCommand", Reload); } }

        private void Change(bool selected, System.Func<DefaultResponse> change)
        {
            if (selected && change().Response == EResponse.Ok)
                Reload();
        }

        private void Reload()
        {
            ExcludedProcesses.Clear();
            foreach (var process in ProcessExclusionService.GetExcludedProcesses().ExcludedProcesses.Items.Where(p => !p.IsHidden).OrderBy(p => p.Name))
                ExcludedProcesses.Add(process);
            Processes.Clear();
            foreach (var name in ProcessExclusionService.GetProcessesNotExcluded().Processes)
                Processes.Add(name);
        }

        public bool OnShowView()
        {
            Reload();
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
