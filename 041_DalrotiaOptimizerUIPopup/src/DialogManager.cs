/*
 * Base for popup dialog managers: each subclass sets PopupType and supplies setup, teardown and
 * dialog creation, while ShowDialog and ReleaseDialog tell subscribers of the Popup event what to
 * do.
 */
namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using Dalrotia.Optimizer.UI.Common;
    using global::Dalrotia.Optimizer.UI.Views;
    using global::Dalrotia.Optimizer.UI.ViewModels;
    using Microsoft.Practices.Unity;

    public abstract class DialogManager
    {
        protected DialogManager(IUnityContainer container)
        {
            Container = container;
        }

        public event EventHandler<ShowPopupEventArgs> Popup;

        public abstract void Initialize();

        public abstract void Uninitialize();

        public abstract PopupDialog CreateDialog();

        /// <summary>
        /// Raises Popup with this manager's PopupType and the autoClose flag; with no subscribers
        /// the call does nothing.
        /// </summary>
        protected void ShowDialog(bool autoClose = false, bool forceShow = false)
        {
            if (Popup != null)
            {
                Popup(this, new ShowPopupEventArgs { PopupType = PopupType, AutoClose = autoClose });
            }
        }

        /// <summary>
        /// Signals a release with Release set; PopupType in these args keeps its default value, not
        /// this manager's.
        /// </summary>
        protected void ReleaseDialog()
        {
            if (Popup != null)
            {
                Popup(this, new ShowPopupEventArgs { Release = true });
            }
        }

        protected IUnityContainer Container;

        public PopupDialogType PopupType { get; set; }
    }
}
