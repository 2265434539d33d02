/*
 * Builds the result page shown after a shredding run, for either the free-space or the partition
 * shredder. Each concrete subclass only picks the Feature, which selects the text resources and
 * how paths are displayed. OnShowView resets the page, picks a finished or failed headline, and
 * fills ShreddedItems on the dispatcher with one (succeeded, display path, status text) tuple per
 * partition progress. It then formats a count of successes over the total. DoneCommand hands
 * control to the model's ExitFlow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class FreeSpaceShredderResultViewModel : DataShredderResultViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.freespace;
    }

    public class PartitionShredderResultViewModel : DataShredderResultViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.partition;
    }

    public abstract class DataShredderResultViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Used as the prefix for ShreddingTexts lookups and to decide how FolderItem renders each
        /// path.
        /// </summary>
        protected abstract ShreddingFeature Feature { get; }
        /// <summary>
        /// Filled in by Unity property injection, so it is null until the container has built the
        /// object.
        /// </summary>
        [Dependency] public DataShredderModel DataShredderModel { get; set; }
        [Dependency] public Localization Texts { get; set; }

        public ObservableCollection<Tuple<bool, string, string>> ShreddedItems { get; set; }=
            new ObservableCollection<Tuple<bool, string, string>>();

        /// <summary>
        /// Any DeletionErrors value missing from this map makes the lookup in OnShowView throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<DeletionErrors, string> _deletionErrorToString =
            new Dictionary<DeletionErrors, string>
            {
                {
                    DeletionErrors.Success,
                    ""
                },
                {
                    DeletionErrors.Cancelled,
                    Localization.Aborted
                },
                {
                    DeletionErrors.PartitionNotAllowed,
                    Localization.FileShredderPartitionNotAllowed
                }
            };

        private string _shredderFinishedText;
        private string _shredderDescriptionText;
        private bool _showResult;

        public bool ShowResult
        {
            get => _showResult;
            set
            {
                _showResult = value;
                Update("ShowResult");
            }
        }

        public string ShredderDescriptionText
        {
            get => _shredderDescriptionText;
            set
            {
                _shredderDescriptionText = value;
                Update("ShredderDescriptionText");
            }
        }

        public string ShredderFinishedText
        {
            get => _shredderFinishedText;
            set
            {
                _shredderFinishedText = value;
                Update("ShredderFinishedText");
            }
        }

        public bool OnShowView()
        {
            ShreddedItems.Clear();

            ShowResult = false;

            // This is true as soon as at least one partition finished with Success, not only when
            // all did.
            var noErrors = DataShredderModel.PartitionProgresses.Any(item => item.IsDone && item.Error == DeletionErrors.Success);
            var inProgress = DataShredderModel.PartitionProgresses.Any(item => !item.IsDone);

            // Example: two partitions, both done, one Success and one failed, and no cancel, gives
            // the "Shredded" headline with the list hidden. An empty progress list makes noErrors
            // false, so it takes the failed branch.
            if (noErrors && !DataShredderModel.IsCancelled && !inProgress)
            {
                // The resource key is the shredder's name plus a suffix, so each shredder needs
                // matching "Shredded", "FailedShred" and "ShreddedDisks" entries.
                ShredderFinishedText = ShreddingTexts.Get(Feature, "Shredded");
            }
            else
            {
                ShredderFinishedText = ShreddingTexts.Get(Feature, "FailedShred");
                // On failure the item list is shown at once. On success it stays hidden until
                // ShowDeletedResultCommand runs.
                ShowResult = true;
            }

            // Dispatcher.Invoke is synchronous, so ShreddedItems is fully filled before the
            // description text is set below.
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
            {
                foreach (var item in DataShredderModel.PartitionProgresses)
                {
                    // Success alone is not enough. An item with no error that has not finished is
                    // still listed as not succeeded.
                    var succeeded = item.Error == DeletionErrors.Success && item.IsDone;
                    var status = _deletionErrorToString[item.Error];
                    // The third FolderItem argument is true only for the free-space feature.
                    var displayPath = new FolderItem(item.Path, true, Feature == ShreddingFeature.freespace).DisplayPath;

                    ShreddedItems.Add( new Tuple<bool, string, string>(succeeded, displayPath, status));
                }
            });

            // Example: three partitions, two done with Success, passes 2 and 3 into the feature's
            // "ShreddedDisks" format string.
            ShredderDescriptionText = string.Format(ShreddingTexts.Get(Feature, "ShreddedDisks"),
                DataShredderModel.PartitionProgresses.Count(item => item.IsDone && item.Error == DeletionErrors.Success),
                DataShredderModel.PartitionProgresses.Count);

            return true;
        }

        public void OnHideView()
        {
            // method required by interface
        }

        public ICommand DoneCommand => GetCommand("DoneCommand", DataShredderModel.ExitFlow);

        /// <summary>
        /// The only way to reveal the item list after a successful run.
        /// </summary>
        public ICommand ShowDeletedResultCommand => GetCommand("ShowDeletedResultCommand", () => { ShowResult = true; });
    }
}
