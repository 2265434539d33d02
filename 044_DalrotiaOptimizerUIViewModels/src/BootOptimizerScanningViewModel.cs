/*
 * Drives the boot optimizer's scanning page from messenger messages instead of polling a service
 * itself. Once the container is set, it subscribes to show, stop and update messages. A show
 * message switches the boot optimizer host to the scanning page and resets the state: the message
 * title as status, an indeterminate progress bar and cancel enabled. A stop message only ends the
 * indeterminate animation. Its auto-properties raise no change notifications, so each handler
 * calls Update by property name after assigning.
 */
using System;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.Resources.Text;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Common.Messaging;
using System.Windows.Shell;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class BootOptimizerScanningViewModel : ViewModel2
    {
        #region constructor
        /// <summary>
        /// Subscribes this instance to the three boot-optimizer scanning message types once the
        /// container is available, sending each type to its private handler below.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            //register for all messages that this view handles:
            Messenger.Default.Register<BootOptimizerShowScanningMessage>(this, OnShowScanningMessage);
            Messenger.Default.Register<BootOptimizerStopScanningMessage>(this, OnStopScanningMessage);
            Messenger.Default.Register<BootOptimizerUpdateScanningMessage>(this, OnUpdateScanningMessage);
        }

        #endregion

        #region private

        private void OnShowScanningMessage(BootOptimizerShowScanningMessage msg)
        {
            // Resolved by name from the container; if the registered object is not a
            // BootOptimizerViewModel the cast yields null and the page switch is skipped, but the
            // state below is still reset.
            BootOptimizerViewModel bovm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
            if (bovm != null)
                bovm.SetActivePage("BootOptimizerScanning");

            ProgressIsIndeterminate = true;
            CancelPossible = true;
            StatusText = msg.Title;
            Text = string.Empty;

            // The properties are plain auto-properties, so a bound view only sees the new values
            // after these explicit notifications.
            Update("ProgressIsIndeterminate");
            Update("StatusText");
            Update("Text");
            Update("CancelPossible");
        }

        private void OnStopScanningMessage(BootOptimizerStopScanningMessage msg)
        {
            ProgressIsIndeterminate = false;
            Update("ProgressIsIndeterminate");
        }

        private void OnUpdateScanningMessage(BootOptimizerUpdateScanningMessage msg)
        {
        }

        #endregion

        #region interface

        #region commands

        public ICommand CancelCommand
        {
            get
            {
                // GetCommand stores this command under the key "CancelAnalysisCommand".
                // CancelPossible is cleared and announced before the service call, so a bound
                // cancel control is disabled while cancellation runs.
                return GetCommand("CancelAnalysisCommand", () =>
                {
                    CancelPossible = false;
                    Update("CancelPossible");
                    BootScanService.Cancel();
                });
            }
        }

        #endregion

        #region properties

        #region services

        [Dependency]
        public IBootScanServiceClient BootScanService { get; set; }

        #endregion

        #region texts

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #endregion

        #region other properties

        public string StatusText { get; set; }

        public bool ProgressIsIndeterminate { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Always returns 0, so this page shows activity only through ProgressIsIndeterminate.
        /// </summary>
        public double Progress
        {
            get { return 0; }
        }

        public bool CancelPossible { get; set; }

        #endregion

        #endregion
        #endregion
    }
}
