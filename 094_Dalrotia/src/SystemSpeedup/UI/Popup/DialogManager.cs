/*
 * Base for popup managers: subclasses supply their dialog from CreateDialog and raise Popup
 * through ShowDialog to request it and through ReleaseDialog once it has closed.
 */
using System;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public abstract class DialogManager
    {
        public abstract void Initialize();
        public abstract void Uninitialize();
        public abstract PopupDialog CreateDialog();

        public PopupDialogType PopupType { get; set; }
        public event EventHandler<ShowPopupEventArgs> Popup;
        protected IUnityContainer Container;

        protected DialogManager(IUnityContainer container)
        {
            Container = container;
        }

        protected void ShowDialog(bool autoClose = false, bool forceShow = false)
        {
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // check and call.
            var handler = Popup;
            if (handler != null)
            {
                handler(this, new ShowPopupEventArgs { PopupType = PopupType, AutoClose = autoClose });
            }
        }
        
        protected void ReleaseDialog()
        {
            var handler = Popup;
            if (handler != null)
            {
                // PopupType keeps its default here, so handlers must test Release first.
                handler(this, new ShowPopupEventArgs { Release = true });
            }
        }
    }
}
