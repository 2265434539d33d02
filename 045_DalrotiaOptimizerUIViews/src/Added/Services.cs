// Added: the message-box and dialog services the view models resolve (IMessageBox, IDialogService), declared
// nowhere in the Optimizer (SystemSpeedup's 107 and PrivacyPal's 060 hold their own MessageBoxService).
using System.Windows;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using MessageBoxButton = Dalrotia.Optimizer.UI.Common.MessageBoxButton;
using MessageBoxImage = Dalrotia.Optimizer.UI.Common.MessageBoxImage;
using MessageBoxOptions = Dalrotia.Optimizer.UI.Common.MessageBoxOptions;
using MessageBoxResult = Dalrotia.Optimizer.UI.Common.MessageBoxResult;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>The system message box: true for OK/Yes, false for No/Cancel, null when closed otherwise.</summary>
    public class MessageBoxService : IMessageBox
    {
        public bool? Show(string messageBoxText, MessageBoxButton button) => Show(messageBoxText, button, MessageBoxImage.None);

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon) => Show(messageBoxText, button, icon, false);

        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow) =>
            Show(null, messageBoxText, button, icon, MessageBoxResult.None, MessageBoxOptions.None);

        public bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false)
        {
            var systemButton = button == MessageBoxButton.OKWithDoNotShowAgain ? System.Windows.MessageBoxButton.OK
                : button == MessageBoxButton.OkCancelDoNotShow ? System.Windows.MessageBoxButton.OKCancel : (System.Windows.MessageBoxButton)button;
            var result = owner is Window window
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
