/*
 * Shows the drives that a defragmenter optimization has finished with. When a
 * DefragmenterOptimizeResultsMessage arrives (subscribed in OnContainerSet), the message's drive
 * letters are matched against the system drive list, new drive items are built and the Drives
 * change is raised. Hiding the view clears the list, so showing it again without a new message
 * only logs a warning. The done command logs, sends a click event and exits.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterFinishedViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        #region IViewModelEvents members

        public bool OnShowView()
        {
            InitializeView();

            return true;
        }

        public void OnHideView()
        {
            FinalizeView();
        }

        #endregion

        #region Binded properties

        public ICommand DoneCommand
        {
            get
            {
                return GetCommand(
                    "DoneCommand",
                    () =>
                        {
                            Log.Verbose(LogModule.SsuiDashboard, "<Defragmenter> Received finished done command");
                            MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter done");
                            Exit();
                        });
            }
        }

        #endregion

        #region Private methods

        private List<UtilsGetDrivesResponseItem> GetOptimizedDrives(DefragmenterOptimizeResultsMessage msg)
        {
            // Starts from the full system drive list and keeps only drives named in the message.
            var result = GetSystemDrivesList(UtilsService);

            return
                result.Where(
                    sd =>
                        !string.IsNullOrWhiteSpace(sd.Name)
                        && msg.Drives.Any(dd => dd.ToString().ToUpper().Equals(sd.Name[0].ToString().ToUpper()))).
                    ToList();
        }

        #endregion

        #region Messages

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<DefragmenterOptimizeResultsMessage>(this, OnDefragmenterOptimizeResultsMessage);
        }

        /// <summary>
        /// Builds the list of optimized drives
        /// </summary>
        /// <param name="msg">Results message</param>
        private void OnDefragmenterOptimizeResultsMessage(DefragmenterOptimizeResultsMessage msg)
        {
            Log.Verbose(LogModule.SsuiDashboard, "<Defragmenter> Received optimize results message");
            if (msg == null)
            {
                return;
            }

            // A new collection replaces the old one, and the change is raised once after it is
            // filled.
            Drives = new ObservableCollection<DefragmenterDriveItem>();

            Log.Verbose(
                LogModule.SsuiDashboard,
                "<Defragmenter> Getting all system drives for which optimize results are existing");
            var optimizedDrives = GetOptimizedDrives(msg);

            foreach (var driveResGetDrivesResponseItem in optimizedDrives)
            {
                var item = NewDriveItem(driveResGetDrivesResponseItem);
                // Each item's Fragmentation is overwritten with a newly constructed instance.
                item.Fragmentation = new Fragmentation();
                Drives.Add(item);
            }

            Update("Drives");
        }
        #endregion

        #region Private actions

        private void InitializeView()
        {
            // Only logs; the view still shows with no drives.
            if (Drives == null)
            {
                Log.Warning(LogModule.SsuiDashboard, "<Defragmenter> Finished no drives");
            }
        }

        private void FinalizeView()
        {
            // Cleared on hide, so each showing needs a fresh results message to list drives.
            Drives = null;
        }

        #endregion
    }
}
