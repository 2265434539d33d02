/*
 * Base view model for the shredding progress page; each subclass names the ShreddingFeature that
 * selects its title and subtitle texts. While the view is shown, it listens to
 * DataShredderModel.Progress and shows the current partition once progress leaves the
 * indeterminate range. CancelCommand forwards to the shared model.
 */
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public abstract class DataShredderProgressViewModel : ViewModel2, IViewModelEvents
    {
        private double _progress;
        private string _currentPartition = "";

        protected abstract ShreddingFeature Feature { get; }

        [Dependency]
        public DataShredderModel DataShredderModel { get; set; }

        [Dependency]
        public Localization Texts { get; set; }

        public string ShreddingTitle => ShreddingTexts.Get(Feature, "ShreddingTitle");

        public string ShreddingSubtitle
        {
            get
            {
                if (ProgressIsIndeterminate)
                {
                    return ShreddingTexts.Get(Feature, "ShreddingSubtitle");
                }
                return _currentPartition;
            }
        }

        public bool OnShowView()
        {
            DataShredderModel.Progress += OnProgress;
            return true;
        }

        public ICommand CancelCommand => GetCommand("CancelCommand", () =>
            {
                DataShredderModel.CancelShredding();
            });

        public double Progress
        {
            get { return _progress; }
            set
            {
                // Notifications go out only on a real change, and the two derived properties are
                // raised together with Progress.
                if (_progress != value)
                {
                    _progress = value;
                    Update("Progress");
                    Update("ProgressIsIndeterminate");
                    Update("ShreddingSubtitle");
                }
            }
        }

        /// <summary>
        /// Values below 0.1 count as indeterminate. Example: 0.05 shows the generic shredding
        /// subtitle, while 12 shows the current partition name.
        /// </summary>
        public bool ProgressIsIndeterminate => _progress < 0.1;

        private void OnProgress(string currentPartition, double progress)
        {
            _currentPartition = currentPartition;
            Progress = progress;
        }

        public void OnHideView()
        {
            // Unsubscribing here pairs with the subscription in OnShowView. Resetting to 0.01
            // makes the next showing start in the indeterminate state.
            DataShredderModel.Progress -= OnProgress;

            Progress = 0.01;
        }
    }
}
