// The detailed results page's view model (DetailedResultsList, which the cleaner's and the one-click fix's
// results open with ShowScannerCategoryResultsMessage), declared nowhere: it asks the host's result items for the
// subcategory's items and shows them as the first commit's DetailedResultsList*Item rows; Back returns to the page
// that opened it.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class DetailedResultsListViewModel : ViewModel2
    {
        /// <summary>
        /// The view key from the last ShowScannerCategoryResultsMessage; BackCommand returns there
        /// with a leftward fade.
        /// </summary>
        private string _previousViewKey;

        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        public ObservableCollection<DetailedResultsListItem> Items { get; } = new ObservableCollection<DetailedResultsListItem>();

        /// <summary>Set for a subcategory whose details the licence does not show.</summary>
        public bool DisableList { get; private set; }

        public char Icon { get; private set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Each such message restarts the page for a new category and subcategory.
            Messenger.Default.Register<ShowScannerCategoryResultsMessage>(this, OnShowScannerCategoryResultsMessage);
        }

        public ICommand BackCommand => GetCommand("BackCommand", () =>
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(_previousViewKey,
                PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Left, false));

        private void OnShowScannerCategoryResultsMessage(ShowScannerCategoryResultsMessage msg)
        {
            _previousViewKey = msg.PreviousViewKey;
            DisableList = msg.DisableList;
            Icon = msg.Icon;
            // Old rows are cleared at once. DisableList and Icon are announced by name because
            // their auto-properties raise no change themselves.
            Items.Clear();
            Update("DisableList");
            Update("Icon");
            // Subscribing before the query means an answer raised during the call still reaches
            // the handler.
            ResultItemsService.OnQuerySubcategoryItemsFinished += OnQuerySubcategoryItemsFinished;
            ResultItemsService.QuerySubcategoryItems(new CategoryArgs { Category = msg.Category, Subcategory = msg.Subcategory });
        }

        private void OnQuerySubcategoryItemsFinished(object sender, QuerySubcategoryItemsResponse response)
        {
            // Unsubscribes on the first answer, so each message gets exactly one handler call and
            // repeated messages don't stack subscriptions.
            ResultItemsService.OnQuerySubcategoryItemsFinished -= OnQuerySubcategoryItemsFinished;
            // A null response or a null item list yields no rows, and result types ToRow does not
            // know are dropped.
            var rows = (response?.Items ?? new System.Collections.Generic.List<ResultItem>()).Select(ToRow).Where(r => r != null).ToList();
            // Rows are built here but added through the container's dispatcher, so the bound
            // collection is changed on its thread whichever thread raised the event.
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                foreach (var row in rows)
                    Items.Add(row);
            }));
        }

        private static DetailedResultsListItem ToRow(ResultItem item)
        {
            DetailedResultsListItem row;
            // Maps each known result type to its row; a registry result with an empty Item is a
            // key, not a value. Startup statuses become their enum names.
            if (item is FileResultItem file)
                row = new DetailedResultsListFileItem { FileName = file.FileName, Path = file.Path, Size = file.Size };
            else if (item is RegistryResultItem registry)
                row = new DetailedResultsListRegistryItem { Path = registry.Key, Value = registry.Item, IsKey = string.IsNullOrEmpty(registry.Item) };
            else if (item is DatabaseResultItem database)
                row = new DetailedResultsListDatabaseItem { Database = database.Database, Value = database.Value };
            else if (item is StartupResultItem startup)
                row = new DetailedResultsListStartupItem { Name = startup.Name, Publisher = startup.Publisher, CurrentStatus = startup.CurrentStatus.ToString(), NewStatus = startup.NewStatus.ToString() };
            else
                return null;
            // Id and the checked state are copied for every row type, linking the row back to its
            // result item.
            row.Id = item.Id;
            row.IsChecked = item.Checked;
            return row;
        }
    }
}
