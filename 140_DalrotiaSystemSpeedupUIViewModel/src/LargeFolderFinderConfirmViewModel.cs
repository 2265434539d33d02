/*
 * View model for a yes/no confirmation dialog. Both commands close the dialog through the shared
 * messenger and pass Yes or No as the result. Two flags are exposed for binding.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LargeFolderFinderConfirmViewModel : ViewModel2
    {
        /// <summary>
        /// Resolved from the container on every read.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        private bool _subFoldersChecked = false;
        public bool RecursiveChecked
        {
            get
            {
                return _subFoldersChecked;
            }
            // Raises the change notice on every set, even when the value is unchanged.
            set
            {
                _subFoldersChecked = value;
                Update("RecursiveChecked");
            }
        }

        private bool _isDirectory = false;
        public bool IsDirectory
        {
            get
            {
                return _isDirectory;
            }
            set
            {
                _isDirectory = value;
                Update("IsDirectory");
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return GetCommand("ConfirmCommand", () =>
                {
                    // The two commands differ only in the result sent: Yes here, No from
                    // CancelCommand.
                    Messenger.Default.Send(new CloseDialogMessage() { Result = MessageBoxResult.Yes });
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    Messenger.Default.Send(new CloseDialogMessage() { Result = MessageBoxResult.No });
                });
            }
        }
    }
}
