/*
 * Shows the details of one analyzed drive and returns to the drive list page. Once the container
 * is set, the view model listens for the details message. The handler keeps the message's whole
 * drive list and builds Drive from the entry whose Letter equals the message's Drive. The back
 * command sends that same list to the "DefragmenterDefragDrives" page and then shows the page, so
 * the list page gets back the drives it passed in.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Linq;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public class DefragmenterDetailsViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        private List<DefragmenterDriveInformation> _drives { get; set; }
        public DefragmenterDriveItem Drive { get; set; }

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<ShowDefragmenterDetailsMessage>(this, OnDefragmenterDetailsMessage);
        }

        public bool OnShowView()
        {
            return true;
        }

        public void OnHideView()
        {
        }

        public ICommand BackCommand => GetCommand("BackCommand", () =>
        {
            Log.Verbose(LogModule.Optimizer, "<Defragmenter> Received back command");
            MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter back");

            SendMessage("DefragmenterDefragDrives", new DefragmenterAnalyzeResultsMessage
            {
                Drives = _drives
            });

            ShowPage("DefragmenterDefragDrives");
        });

        private void OnDefragmenterDetailsMessage(ShowDefragmenterDetailsMessage msg)
        {
            Log.Verbose(LogModule.Optimizer, "<Defragmenter> Received details message");

            // The full list is kept only so BackCommand can hand it back to the list page.
            _drives = msg.Drives;
            // FirstOrDefault yields null when no drive letter matches msg.Drive, and that value is
            // passed to FromDriveInformation as it is.
            Drive = DefragmenterDriveItem.FromDriveInformation(
                msg.Drives.FirstOrDefault(d => d.Letter == msg.Drive)
            );
            // Drive is an auto-property that raises no notification itself, so the binding is
            // refreshed here by name.
            Update(nameof(Drive));
        }

        private void InitializeView()
        {
        }
    }
}
