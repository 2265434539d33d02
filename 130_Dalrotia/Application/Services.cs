// The message box and file dialogs that the view models take (086's IMessageBox, IOpenFileDialog,
// IFolderBrowserDialog; nothing implements them in GameBooster). The message box is the product's own dialog
// (MessageBoxDialogViewModel in the "MessageBoxDialog" window); the file dialogs are Windows' (WinForms).
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.ViewModels;
using Microsoft.Practices.Unity;
using Forms = System.Windows.Forms;

namespace Dalrotia.GameBooster.UI.Application
{
    /// <summary>
    /// Every IMessageBox overload ends in the one private Show, which passes on the text, caption,
    /// buttons and icon and maps the dialog's result to a nullable bool.
    /// </summary>
    public class MessageBoxService : IMessageBox
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>Yes and Ok give true, No and Cancel false.</summary>
        private bool? Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon, string setKey, string setDefault)
        {
            // The view model is resolved by name and cast, and this same instance becomes the
            // window's data context; its Result is read back after the dialog has closed.
            var viewModel = (MessageBoxDialogViewModel)Container.Resolve<object>("MessageBoxDialogViewModel");
            // The last argument is true only when a setKey is given.
            viewModel.Init(caption, text, button, icon, setKey, setDefault, setKey != null);
            // Invoke runs the dialog on the dispatcher's thread and returns only after ShowDialog
            // has returned, so a caller on a background thread still waits for the answer before
            // Result is read.
            Container.Resolve<Dispatcher>().Invoke(() =>
            {
                var window = Container.Resolve<IShow>("MessageBoxDialog");
                window.DataContext = viewModel;
                window.ShowDialog();
            });
            switch (viewModel.Result)
            {
                case MessageBoxResult.Ok:
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                case MessageBoxResult.Cancel:
                    return false;
                // Any result other than these four gives null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Overloads without a caption show an empty one, and those without buttons or icon use Ok
        /// and None.
        /// </summary>
        public bool? Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.Ok, MessageBoxImage.None, null, null);
        public bool? Show(string messageBoxText, string caption) => Show(messageBoxText, caption, MessageBoxButton.Ok, MessageBoxImage.None, null, null);
        public bool? Show(object owner, string messageBoxText) => Show(messageBoxText);
        public bool? Show(string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText, caption, button, MessageBoxImage.None, null, null);
        public bool? Show(object owner, string messageBoxText, string caption) => Show(messageBoxText, caption);
        public bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => Show(messageBoxText, caption, button, icon, null, null);
        public bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText, caption, button);
        public bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => Show(messageBoxText, caption, button, icon);
        public bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => Show(messageBoxText, caption, button, icon);
        public bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, System.Windows.MessageBoxOptions options) => Show(messageBoxText, caption, button, icon);
        public bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => Show(messageBoxText, caption, button, icon);
        public bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, System.Windows.MessageBoxOptions options) => Show(messageBoxText, caption, button, icon);
        /// <summary>
        /// This is the only overload whose setKey and setDefault reach the dialog.
        /// </summary>
        public bool? Show(string messageBoxText, string caption, MessageBoxButton yesNo, MessageBoxImage question, MessageBoxResult no, string SetKey, string SetDefault) => Show(messageBoxText, caption, yesNo, question, SetKey, SetDefault);
    }

    public class OpenFileDialogService : IOpenFileDialog
    {
        public bool Multiselect { get; set; }
        public string Filter { get; set; }
        public bool DereferenceLinks { get; set; }
        public string InitialDirectory { get; set; }
        /// <summary>The folder of the chosen files.</summary>
        public string CurrentDirectory => FileNames.Select(Path.GetDirectoryName).FirstOrDefault();
        /// <summary>
        /// Starts empty and is replaced only by ShowDialog. CurrentDirectory takes the folder of
        /// its first entry, or null when it is empty.
        /// </summary>
        public string[] FileNames { get; private set; } = new string[0];

        public bool? ShowDialog()
        {
            // A fresh WinForms dialog is built from the current properties on each call and
            // disposed afterwards, so property changes apply to the next ShowDialog.
            using (var dialog = new Forms.OpenFileDialog { Multiselect = Multiselect, Filter = Filter, DereferenceLinks = DereferenceLinks, InitialDirectory = InitialDirectory })
            {
                // Only OK counts as success, so the returned value is never null.
                var result = dialog.ShowDialog() == Forms.DialogResult.OK;
                // On cancel FileNames becomes empty, so an earlier selection never survives a
                // cancelled dialog.
                FileNames = result ? dialog.FileNames : new string[0];
                return result;
            }
        }
    }

    public class FolderBrowserDialogService : IFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = SelectedPath })
            {
                var result = dialog.ShowDialog() == Forms.DialogResult.OK;
                // On cancel SelectedPath keeps its old value, and because it also seeds the
                // dialog, the last chosen folder opens next time.
                if (result)
                    SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
