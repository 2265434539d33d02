/*
 * Lists the drives that an analyze pass reported and lets the user pick which ones to defragment.
 * When a DefragmenterAnalyzeResultsMessage arrives, Drives is rebuilt from the system drive list,
 * keeping only drives named in the message. Each kept drive starts checked and gets its
 * fragmentation value. DefragCommand checks the defragmenter status, sends the checked drives in a
 * StartDefragmenterOptimizeMessage and switches to the optimize page. Hiding the view clears
 * Drives, so the list is empty again until the next results message arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterDefragDrivesViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        protected override void OnContainerSet()
        {
            // Drives is rebuilt every time a results message arrives, whether or not this view is
            // visible.
            Messenger.Default.Register<DefragmenterAnalyzeResultsMessage>(this, OnDefragmenterAnalyzeResultsMessage);
        }

        public bool OnShowView()
        {
            InitializeView();
            return true;
        }

        public void OnHideView()
        {
            FinalizeView();
        }

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                    {
                        Log.Verbose(LogModule.Defragmenter, "<Defragmenter> Received defrag back command");
                        MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter defrag back");
                        ShowPage("DefragmenterSelectDrives");
                    });
            }
        }

        public ICommand DefragCommand
        {
            get
            {
                return GetCommand("DefragCommand",
                    () =>
                    {
                        List<StartDefragmenterOptimizeMessageDrive> drivesToOptimize;
                        Log.Verbose(LogModule.Defragmenter,
                            "<Defragmenter> Received defrag command");
                        MixpanelHelper.SendClickEvent(MixpanelService,
                            "defragmenter optimize");

                        // check defrag is not running
                        var status = DefragmenterService.GetStatus();
                        // A run started by OptimizeOSTab does not block a new defrag. Any other
                        // running requester shows an error and the command stops there.
                        if (status.Response == EResponse.RequestSentOtherProcessRunning &&
                            status.Requester != DefragRequester.OptimizeOSTab)
                        {
                            // The message box is started as a task, so the command returns without
                            // waiting for the user to close it.
                            TaskFactory.Start("ShowDefragmenterIsRunningText",
                                () =>
                                    MessageBox.Show(
                                        CustomTextHelper.GetDefragmenterIsRunningText(status.Requester),
                                        MessageBoxButton.OK, MessageBoxImage.Error, false), null);
                            return;
                        }

                        // A checked drive whose letter is '?' is left out. Fragmentation is copied
                        // from the item and is -1 when the analyze result had no entry for that
                        // letter.
                        drivesToOptimize = (from drive in Drives
                            where drive.Checked && drive.Letter != '?'
                            select
                                new StartDefragmenterOptimizeMessageDrive
                                    {
                                        Letter = drive.Letter,
                                        Fragmentation = drive.Fragmentation
                                    }).ToList();
                        SendMessage("DefragmenterOptimize",
                            new StartDefragmenterOptimizeMessage { Drives = drivesToOptimize });
                        ShowPage("DefragmenterOptimize");
                    }, () => Drives != null && Drives.Any(drive => drive.Checked));
            }
        }

        #region Proxy interaction

        private List<UtilsGetDrivesResponseItem> GetAnalyzedDrives(DefragmenterAnalyzeResultsMessage msg)
        {
            var list = GetSystemDrivesList(UtilsService);

            // System drives with a blank name are dropped before Name[0] is read. The rest are
            // matched by their first character, ignoring case, so a drive named "c:\" matches
            // letter 'C'.
            return
                list.Where(sd => !string.IsNullOrWhiteSpace(sd.Name) && msg.Drives.Any(dd =>dd.Letter.ToString().ToUpper().Equals(sd.Name[0].ToString().ToUpper()))).ToList();
        }

        private float GetDriveFragmentation(DefragmenterAnalyzeResultsMessage msg, char letter)
        {
            var driveResult = msg.Drives.FirstOrDefault(d => d.Letter.ToString().ToUpper().Equals(letter.ToString().ToUpper()));
            // -1 marks a letter that has no entry in the message.
            return driveResult == null ? -1 : driveResult.Fragmentation;
        }

        #endregion

        #region View message processing

        private void OnDefragmenterAnalyzeResultsMessage(DefragmenterAnalyzeResultsMessage msg)
        {
            Log.Verbose(LogModule.Defragmenter, "<Defragmenter> Received analyze results message");

            if (msg != null)
            {
                // The old collection is replaced, not cleared, so the items of the previous
                // analyze are dropped together with their handlers.
                Drives = new ObservableCollection<DefragmenterDriveItem>();

                Log.Verbose(LogModule.Defragmenter,
                    "<Defragmenter> Getting all system drives for which an analyze results are existing");
                List<UtilsGetDrivesResponseItem> driveItems = GetAnalyzedDrives(msg);

                foreach (UtilsGetDrivesResponseItem utilsGetDrivesResponseItem in driveItems)
                {
                    var item = NewDriveItem(utilsGetDrivesResponseItem);

                    item.Checked = true;
                    item.Fragmentation = GetDriveFragmentation(msg, item.Letter);
                    // Subscribing lets every toggle refresh AllSelected and the enabled state of
                    // DefragCommand.
                    item.CheckedChanged += DriveItemCheckedChanged;

                    Drives.Add(item);
                }

                Update("Drives");
            }
        }

        #endregion

        #region Private: Events & Methods

        private void DriveItemCheckedChanged(DefragmenterDriveItem sender)
        {
            Update("AllSelected");
            // this is needed to ensure the command can be run
            DefragCommand.UpdateCommand();
        }

        private void InitializeView()
        {
            if (Drives == null)
            {
                Log.Warning(LogModule.Defragmenter, "<Defragmenter> Defrag no drives");
            }

            // Drives is null when the view is shown before any results message or after a hide.
            // Only a warning is logged, and the command stays disabled.
            DefragCommand.UpdateCommand();
            Update("AllSelected");
        }

        private void FinalizeView()
        {
            // After this, only a new analyze results message fills the list again.
            Drives = null;
        }

        #endregion
    }
}
