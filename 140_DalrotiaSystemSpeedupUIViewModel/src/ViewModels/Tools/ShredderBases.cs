// The free-space and partition shredder bases the view models use and no first-commit file declares (written from their callers).
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    /// <summary>
    /// The shredders' texts (125) are keyed by the shredder's name (FreeSpaceShredderShredded, PartitionShredderShreddingTitle, …),
    /// while the pages know it by the feature the service gets (freespace, partition).
    /// </summary>
    public static class ShreddingTexts
    {
        public static string Get(ShreddingFeature feature, string key) => Localization.ResourceManager.GetString(
            (feature == ShreddingFeature.freespace || feature == ShreddingFeature.FreeSpaceWiper ? "FreeSpaceShredder" : "PartitionShredder") + key);
    }

    /// <summary>
    /// The wizard of one data shredder (Name is the feature): the model's pages map onto this shredder's views
    /// ("FreeSpaceShredderChoose", "...Progress", "...Result"); Parent goes back to the shredding board.
    /// </summary>
    public abstract class DataShredderMainBaseViewModel : ProxyViewModel, IFeatureMainViewModel
    {
        [Dependency]
        public DataShredderModel DataShredderModel { get; set; }

        private string ViewPrefix => GetType().Name.Replace("MainViewModel", "");

        protected override void InitializeView()
        {
            DataShredderModel.MainViewModel = this;
            DataShredderModel.EnterFlow();
        }

        public void SetActivePage(DataShredderPage page)
        {
            if (page == DataShredderPage.Parent)
            {
                ActivePage = null;
                ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel"))
                    .SetContentView("ShreddingBoard", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left);
                return;
            }
            SetActivePage(ViewPrefix + (page == DataShredderPage.Editor ? "Choose" : page.ToString()));
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            direction = PanelAnimationInfo.Direction.Right;
            animation = PanelAnimationInfo.Animation.Slide;
        }
    }

    /// <summary>
    /// The first page of a data shredder: the physical disks with their partitions (from the service), the deletion
    /// method, then a confirmation (ShowAccept) before the checked partitions are shredded.
    /// </summary>
    public abstract class DataShredderChooseViewModel : ViewModel2, IViewModelEvents
    {
        private bool _showAccept;

        protected abstract ShreddingFeature Feature { get; }

        [Dependency]
        public DataShredderModel DataShredderModel { get; set; }

        public ObservableCollection<FolderItem> Items { get; } = new ObservableCollection<FolderItem>();

        public ObservableCollection<ShredderMethods> DeletionMethods { get; } =
            new ObservableCollection<ShredderMethods>(System.Enum.GetValues(typeof(ShredderMethods)).Cast<ShredderMethods>().Distinct());

        public ShredderMethods SelectedMethod { get; set; } = ShredderMethods.Basic_Random_1_Pass;

        public string Title => ShreddingTexts.Get(Feature, "ShreddingTitle");

        public bool ShowAccept
        {
            get { return _showAccept; }
            set { _showAccept = value; Update(nameof(ShowAccept)); }
        }

        /// <summary>The enabled, checked partitions (a checked disk stands for all its partitions).</summary>
        public System.Collections.Generic.List<FolderItem> SelectedPartitions =>
            Items.SelectMany(d => d.SubItems.Any() ? d.SubItems.Where(p => p.IsChecked || d.IsChecked) : new[] { d }.Where(p => p.IsChecked))
                .Where(p => p.IsEnabled && !string.IsNullOrEmpty(p.ShredPath)).ToList();

        public ICommand ShredCommand => GetCommand("ShredCommand", () => ShowAccept = true, () => SelectedPartitions.Any());

        public ICommand BackToChooseViewCommand => GetCommand("BackToChooseViewCommand", () => ShowAccept = false);

        public ICommand AcceptCommand => GetCommand("AcceptCommand", () =>
        {
            ShowAccept = false;
            var partitions = SelectedPartitions;
            DataShredderModel.StartShredding(partitions.Select(p => p.ShredPath).ToList(), SelectedMethod, Feature,
                string.Join(", ", partitions.Select(p => p.DisplayPath)));
        });

        public ICommand BackCommand => GetCommand("BackCommand", DataShredderModel.ExitFlow);

        public ICommand CheckItemCommand => GetCommand("CheckItemCommand", () => UpdateCommand("ShredCommand"));

        public bool OnShowView()
        {
            ShowAccept = false;
            DataShredderModel.OnDisks += OnDisks;
            DataShredderModel.QueryPhysicalDisks();
            return true;
        }

        public void OnHideView()
        {
            DataShredderModel.OnDisks -= OnDisks;
        }

        private void OnDisks(System.Collections.Generic.List<string> disks)
        {
            System.Action fill = () =>
            {
                Items.Clear();
                foreach (var disk in disks)
                    Items.Add(new FolderItem(disk, false));
                UpdateCommand("ShredCommand");
            };
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) fill(); else dispatcher.Invoke(fill);
        }
    }
}
