// The message-box and dialog services the view models resolve (IMessageBox, IDialogService), declared
// nowhere in the Optimizer (SystemSpeedup's 107 and PrivacyPal's 060 hold their own MessageBoxService).
using System;
using System.Windows;
using System.Windows.Threading;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using MessageBoxButton = Dalrotia.Optimizer.UI.Common.MessageBoxButton;
using MessageBoxImage = Dalrotia.Optimizer.UI.Common.MessageBoxImage;
using MessageBoxOptions = Dalrotia.Optimizer.UI.Common.MessageBoxOptions;
using MessageBoxResult = Dalrotia.Optimizer.UI.Common.MessageBoxResult;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// The system message box, or with custom content the app's own (MessageBoxDialog): true for OK/Yes, false for
    /// No/Cancel, null when closed otherwise.
    /// </summary>
    public class MessageBoxService : IMessageBox
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public bool? Show(string messageBoxText, MessageBoxButton button) => Show(messageBoxText, button, MessageBoxImage.None);

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon) => Show(messageBoxText, button, icon, false);

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow) =>
            Show(null, messageBoxText, button, icon, MessageBoxResult.None, MessageBoxOptions.None);

        public bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false)
        {
            var systemButton = button == MessageBoxButton.OKWithDoNotShowAgain ? System.Windows.MessageBoxButton.OK
                : button == MessageBoxButton.OkCancelDoNotShow ? System.Windows.MessageBoxButton.OKCancel : (System.Windows.MessageBoxButton)button;
            var result = customContent != null ? (System.Windows.MessageBoxResult)ShowWithContent(messageBoxText, button, icon, customContent)
                : owner is Window window
                ? System.Windows.MessageBox.Show(window, messageBoxText, Resources.Text.Localization.QuaneTo, systemButton, (System.Windows.MessageBoxImage)icon)
                : System.Windows.MessageBox.Show(messageBoxText, Resources.Text.Localization.QuaneTo, systemButton, (System.Windows.MessageBoxImage)icon);
            switch (result)
            {
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    return true;
                case System.Windows.MessageBoxResult.No:
                case System.Windows.MessageBoxResult.Cancel:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The custom content (the close-browsers list) inside the app's message box view, in a window of its own; the
        /// calling (background) thread waits for a button or the content's CloseDialogMessage, closing the window cancels.
        /// </summary>
        private MessageBoxResult ShowWithContent(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, object customContent)
        {
            var dialog = (MessageBoxDialogViewModel)Container.Resolve<object>("MessageBoxDialogViewModel");
            var dispatcher = Container.Resolve<Dispatcher>();
            Window window = null;
            EventHandler closed = (s, e) => Messenger.Default.Send(new CloseDialogMessage { Result = MessageBoxResult.Cancel });
            dispatcher.Invoke(() =>
            {
                dialog.Init(messageBoxText, button, icon, customContent);
                window = (Window)Container.Resolve<object>("ModalDisplayWindow");
                ((IHasContent)window).Content = Container.Resolve<object>("MessageBoxDialog");
                window.Closed += closed;
            });
            dispatcher.BeginInvoke((Action)(() => window.ShowDialog()));
            var result = dialog.ShowDialog();
            dispatcher.Invoke(() =>
            {
                window.Closed -= closed;
                ((IHasContent)window).Content = null;
                window.Close();
            });
            return result;
        }

        /// <summary>Two titled buttons as Yes (0) and No (1); -1 when closed.</summary>
        public int Show(string messageBoxText, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo = 0)
        {
            var text = messageBoxText + "\r\n\r\n" + string.Join(" / ", buttonTitles);
            var answer = Show(text, MessageBoxButton.YesNo, icon);
            return answer == true ? 0 : answer == false ? 1 : -1;
        }
    }

    /// <summary>Shows the window registered under popupKey with the view model as its data context, modally.</summary>
    public class DialogService : IDialogService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey)
        {
            var window = (Window)Container.Resolve<object>(popupKey);
            window.DataContext = viewModel;
            return window.ShowDialog();
        }
    }
}
