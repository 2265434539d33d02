/*
 * Backs a confirmation dialog that shows a list of application items, an action text and a blur
 * radius for the view to bind to. Both commands answer by sending a CloseDialogMessage through the
 * default messenger, Yes or No. The code that opened the dialog gets the choice from that message,
 * not from this object. Hiding the view drops the item list.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class UninstallerConfirmViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Localization is resolved from the container on each read; nothing is cached here.
        /// </summary>
        public object Texts => Container.Resolve<Localization>();
        
        private List<ApplicationViewItem> _items;
        public double BlurRadius { get; set; }

        public string ActionText
        {
            get
            {
                return _actionText;
            }
            set
            {
                _actionText = value;
                // The field is set before Update is called, so anything reacting to the name reads
                // the new value.
                Update(nameof(ActionText));
            }
        }

        public List<ApplicationViewItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                Update(nameof(Items));
            }
        }

        private string _actionText;

        public ICommand ConfirmCommand
        {
            get
            {
                return GetCommand(nameof(ConfirmCommand), () =>
                {
                    Messenger.Default.Send(new CloseDialogMessage() { Result = MessageBoxResult.Yes });
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand(nameof(CancelCommand), () =>
                {
                    Messenger.Default.Send(new CloseDialogMessage() { Result = MessageBoxResult.No });
                });
            }
        }
        public void OnHideView()
        {
            // Clears the backing field directly, bypassing the Items setter, so no Update is
            // raised for this change.
            _items = null;
        }

        public bool OnShowView()
        {
            // Always allows the view to show, and prepares no state first.
            return true;
        }
    }
}
