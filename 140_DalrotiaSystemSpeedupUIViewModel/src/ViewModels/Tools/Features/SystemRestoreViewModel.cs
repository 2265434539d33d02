/*
 * Shows the system restore points reported by the restore service and lets the user refresh the
 * list, remove a point or restore to one. Loading happens in two steps: RefreshRestorePointList
 * starts a query and subscribes OnListLoaded, which later rebuilds the bound list on the
 * dispatcher and unsubscribes itself. The restorePointListIsLoading flag disables refresh, remove
 * and restore while a query is pending; remove and restore also need a selected point. The service
 * identifies points by their Sequence number.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard.Commands.Microsoft.Windows.Controls.Standard;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Windows.Forms;
using System.Globalization;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools.Features
{
    /// <summary>
    /// One display row for a restore point; Sequence is the number sent back to the service to
    /// remove the point or restore to it.
    /// </summary>
    public class RestorePointInfo
    {
        #region Properties

        public string Name { get; set; }
        public string Created { get; set; }
        public string Type { get; set; }
        public int Sequence { get; set; }

        #endregion Properties
    }

    public class SystemRestoreViewModel : ViewModel
    {
        #region Collections

        private enum _collections
        {
            RestorePointsList,
        }

        #endregion Collections

        #region Fields

        RestorePointInfo _selectedRestorePoint;

        /// <summary>
        /// True from the start of a query until its result has been applied on the dispatcher.
        /// </summary>
        bool restorePointListIsLoading = false;

        #endregion Fields

        #region Properties

        [Dependency]
        public ISystemRestoreService SystemRestore { get; set; }

        [Dependency]
        public IUtilsService UtilsService { get; set; }

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }
        /// <summary>
        /// Setting the selection re-evaluates the remove and restore commands, which both need a
        /// selected point.
        /// </summary>
        public RestorePointInfo SelectedRestorePoint
        {
            get { return _selectedRestorePoint; }
            set
            {
                _selectedRestorePoint = value;
                RemoveCommand.UpdateCommand();
                RestoreCommand.UpdateCommand();
            }
        }

        /// <summary>
        /// Converts the raw type number to localized text; any value not listed, including unknown
        /// numbers, falls through to the custom text.
        /// </summary>
        private string RestorePointTypeToStr(int pointType)
        {
            switch ((RestorePointType)pointType)
            {
                case RestorePointType.APPLICATION_INSTALL:
                    return Localization.RestoreApplicationInstall;
                case RestorePointType.APPLICATION_UNINSTALL:
                    return Localization.RestoreApplicationUninstall;
                case RestorePointType.CANCELLED_OPERATION:
                    return Localization.RestoreCancelledOperation;
                case RestorePointType.DEVICE_DRIVER_INSTALL:
                    return Localization.RestoreDriverInstall;
                case RestorePointType.MODIFY_SETTINGS:
                    return Localization.RestoreModifySettings;
                default:
                    return Localization.RestoreCustom;                
            }            
        }

        /// <summary>
        /// A null response is ignored, so the handler stays subscribed and the loading flag stays
        /// set. Otherwise the work is queued with BeginInvoke and runs later on the dispatcher's
        /// thread, where the handler unsubscribes before building the list.
        /// </summary>
        private void OnListLoaded(SystemRestorePointsResponse response)
        {
            if (response != null)
            {
                Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke((Action)(() =>
                {
                    SystemRestore.OnFinished -= OnListLoaded;
                    var newRestorePointsList = new ObservableCollection<RestorePointInfo>();

                    foreach (var restorePoint in response.RestorePointsList)
                    {
                        newRestorePointsList.Add(new RestorePointInfo
                        {
                            Name = restorePoint.Title,
                            Created = restorePoint.CreationTime.ToString(CultureInfo.InvariantCulture),
                            Type = this.RestorePointTypeToStr((int)restorePoint.PointType),
                            Sequence = restorePoint.Sequence
                        });
                    }
                    // The collection is replaced and the flag cleared before the commands are
                    // re-evaluated, so their can-execute checks see the new state.
                    this[_collections.RestorePointsList] = newRestorePointsList;

                    restorePointListIsLoading = false;
                    RemoveCommand.UpdateCommand();
                    RefreshCommand.UpdateCommand();
                    RestoreCommand.UpdateCommand();
                }));
            }
        }

        /// <summary>
        /// The handler is attached only after the query reports OK. On any other result the flag
        /// stays true and the gated commands stay disabled.
        /// </summary>
        void RefreshRestorePointList()
        {
            restorePointListIsLoading = true;
            var responce = SystemRestore.QuerySystemRestorePoints();
            if (responce.Result == SystemRestoreResult.OK)
                SystemRestore.OnFinished += OnListLoaded;
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            RefreshRestorePointList();
        }

        #endregion Properties

        #region Commands

        bool restorePointSelected
        {
            get
            {
                return SelectedRestorePoint != null;
            }
        }

        /// <summary>
        /// Refresh is blocked only while a query is pending.
        /// </summary>
        ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand
                    ?? (_refreshCommand = new DelegateCommand(() => RefreshRestorePointList(), () => !restorePointListIsLoading));
            }
        }

        /// <summary>
        /// Removes the point by sequence number and reloads the list only when the service reports
        /// OK.
        /// </summary>
        void RemoveRestorePoint()
        {
            var res = SystemRestore.RemoveRestorePoint(new RestorePointArgs { Sequence = SelectedRestorePoint.Sequence });

            if (res.Result == SystemRestoreResult.OK)
                RefreshRestorePointList();
        }
        ICommand _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (_removeCommand = new DelegateCommand(() => RemoveRestorePoint(), () => !restorePointListIsLoading && restorePointSelected));
            }
        }

        /// <summary>
        /// Builds a three-line confirmation from the selected point's name and creation time. On
        /// Yes it restores by sequence number and, if the service reports OK, asks the utils
        /// service to restart Windows.
        /// </summary>
        void RestoreToSelected()
        {
            var confirmation = Localization.RestoreConfirmation + "\n" +
                string.Format(Localization.RestorePointInfo, SelectedRestorePoint.Name, SelectedRestorePoint.Created) + "\n" + 
                Localization.RestartNote;
            DialogResult res = MessageBox.Show(confirmation, "Dalrotia System Speedup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if( res == DialogResult.Yes)
            {
                var restoreResult = SystemRestore.RestoreTo(new RestorePointArgs { Sequence = SelectedRestorePoint.Sequence });
                
                if (restoreResult.Result == SystemRestoreResult.OK)
                    UtilsService.RestartWindows();
            }
        }
        ICommand _restoreCommand;
        public ICommand RestoreCommand
        {
            get
            {
                return _restoreCommand ?? (_restoreCommand = new DelegateCommand(() => RestoreToSelected(), () => !restorePointListIsLoading && restorePointSelected));
            }
        }
        #endregion Commands
    }
}
