/*
 * Backs the system restore points list. On show it subscribes to the query-finished event, starts
 * the query and creates an empty list, which the handler fills, newest first, on the UI
 * dispatcher. Restore asks for confirmation on a background task, then switches to the progress
 * page and requests the restore by sequence number. Remove asks the service to delete the point
 * and drops it from the list. Both commands are enabled only while an item is selected. Hiding the
 * page unsubscribes and releases the list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using Microsoft.Practices.Prism;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class WindowsRestorePointsViewModel : ViewModel2, IViewModelEvents
    {
        #region Dependecny

        [Dependency]
        public ISystemRestoreServiceClient SystemRestoreService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        #endregion

        #region Private fields

        private ObservableCollection<SystemRestorePoint> _items;
        private SystemRestorePoint _selectedItemPoint;

        #endregion

        #region Commands
        public ICommand RestoreCommand
        {
            get
            {
                // The command acts on its parameter, while can-execute checks only SelectedItem. A
                // parameter that is not a SystemRestorePoint is ignored.
                return GetCommand<object>("RestoreCommand",
                    obj =>
                    {
                        var restorePoint = obj as SystemRestorePoint;
                        if (restorePoint == null)
                            return;
                        // The click event is sent before confirmation, and declining sends a
                        // separate cancel event.
                        MixpanelHelper.SendClickEvent(MixpanelService, "restore system");
                        TaskFactory.Start("RestoreSystem", () =>
                        {
                            // The confirmation runs off the UI thread, and only an explicit true
                            // result proceeds.
                            if (MessageBox.Show(Localization.SystemRestoreToolRestoreMessage, MessageBoxButton.YesNo, MessageBoxImage.Information) == true)
                            {
                                var mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");

                                // If the main window view model does not resolve, the restore is
                                // still requested without a page change.
                                if (mainWindowViewModel != null)
                                {
                                    Container.Resolve<Dispatcher>().BeginInvoke(new System.Action(() =>
                                        mainWindowViewModel.SetContentView(
                                            "WindowsRestorePointsProgress",
                                            animation: PanelAnimationInfo.Animation.Slide,
                                            direction: PanelAnimationInfo.Direction.Down_to_Up,
                                            notifyParent: false)));
                                }

                                SystemRestoreService.Restore(new RestorePointArgs()
                                {
                                    Sequence = restorePoint.Sequence
                                });
                            }
                            else
                            {
                                MixpanelHelper.SendClickEvent(MixpanelService, "restore system cancel");
                            }
                        });
                    }, obj => SelectedItem != null);
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return GetCommand<object>("RemoveCommand",
                    obj =>
                    {
                        var item = obj as SystemRestorePoint;
                        if (item == null)
                            return;
                        MixpanelHelper.SendClickEvent(MixpanelService, "remove system restore point");
                        // The service call and the list removal happen right away, without waiting
                        // for a result. RestorePointsAvailable is refreshed because the count
                        // changed.
                        SystemRestoreService.Remove(new RestorePointArgs()
                        {
                            Sequence = item.Sequence
                        });
                        Items.Remove(item);
                        Update("RestorePointsAvailable");
                    }, obj => SelectedItem != null);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand",
                    () =>
                    {
                        var mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                        // Returns to the backup/restore board sliding right to left, keeping the
                        // current view (dismissCurrent false) and allowing navigation back.
                        mainWindowViewModel.SetContentView("BackupRestoreBoard",
                            animation: PanelAnimationInfo.Animation.Slide,
                            direction: PanelAnimationInfo.Direction.Right_to_Left,
                            openAnimationStartPoint: 0.5f,
                            closeAnimationStartPoint: 0.0f,
                            openAnimationToValue: 0.5f,
                            canBackTo: true,
                            dismissCurrent: false,
                            notifyParent: true);
                    });
            }
        }

        #endregion

        #region Properties

        public object Texts => Container.Resolve<Localization>();


        public ObservableCollection<SystemRestorePoint> Items
        {
            get => _items;
            set
            {
                _items = value;
                Update("Items");
            }
        }

        public double BlurRadius { get; set; }

        /// <summary>
        /// Changing the selection re-evaluates both commands' can-execute checks.
        /// </summary>
        public SystemRestorePoint SelectedItem
        {
            get => _selectedItemPoint;
            set
            {
                _selectedItemPoint = value;
                Update("SelectedItem");

                this.RemoveCommand.UpdateCommand();
                this.RestoreCommand.UpdateCommand();
            }
        }

        /// <summary>
        /// Reads Items.Count, so it is valid only while Items is set, between OnShowView and
        /// OnHideView.
        /// </summary>
        public bool RestorePointsAvailable => Items.Count > 0;
        #endregion

        #region IViewModelEvents

        public bool OnShowView()
        {
            SystemRestoreService.OnFinishedQueryRestorePoints +=
                OnOnFinishedQueryRestorePoints;
            SystemRestoreService.QuerySystemRestorePoints();
            // Each show starts from a fresh, empty collection, which the query handler fills.
            Items = new ObservableCollection<SystemRestorePoint>();
            return true;
        }

        public void OnHideView()
        {
            SystemRestoreService.OnFinishedQueryRestorePoints -=
                OnOnFinishedQueryRestorePoints;
            // Clearing first lets anything still bound to the old collection see it emptied before
            // the reference is dropped.
            Items.Clear();
            Items = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A null response or list leaves Items unchanged but still refreshes
        /// RestorePointsAvailable.
        /// </summary>
        private void OnOnFinishedQueryRestorePoints(SystemRestorePointsResponse response)
        {
            if (response?.RestorePointsList != null)
            {
                // Invoke blocks until the additions finish, so the notification below follows the
                // new items. The collection is bound to the UI, so it is changed on the
                // dispatcher.
                Container.Resolve<Dispatcher>().Invoke(() =>
                {
                    // Comparing p2 to p1 sorts descending: points created at times 10 and 20 list
                    // 20 first. The response's own list is reordered in place.
                    response.RestorePointsList.Sort((p1, p2) =>
                        {
                            return p2.CreationTime.CompareTo(p1.CreationTime);
                        });
                    Items.AddRange(response.RestorePointsList);
                });
            }
            Update("RestorePointsAvailable");
        }


        #endregion
    }
}
