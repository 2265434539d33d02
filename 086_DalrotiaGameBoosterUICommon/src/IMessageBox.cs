/*
 * Wraps a WPF-style message box and uses the System.Windows button, image, result and options
 * enums. Its overloads add an owner, caption, buttons, icon, default result and options step by
 * step. Each overload returns a nullable bool rather than a MessageBoxResult, so callers only see
 * an accept, reject or no-answer outcome.
 */
using Dalrotia.GameBooster.UI.Resources.Text;
using System.Windows;

namespace Dalrotia.GameBooster.UI.Common
{
    public interface IMessageBox
    {
        bool? Show(string messageBoxText);

        bool? Show(string messageBoxText, string caption);

        bool? Show(object owner, string messageBoxText);

        bool? Show(string messageBoxText, string caption, MessageBoxButton button);

        bool? Show(object owner, string messageBoxText, string caption);

        bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);

        bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button);

        bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);

        bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);

        bool? Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options);

        bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);

        bool? Show(object owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options);

        /// <summary>
        /// This is the only overload with two trailing string parameters, SetKey and SetDefault,
        /// which follow the default result.
        /// </summary>
        bool? Show(string messageBoxText, string caption, MessageBoxButton yesNo, MessageBoxImage question, MessageBoxResult no, string SetKey, string SetDefault);
    }
}
