/*
 * Shows WPF message boxes under one static lock, so callers on other threads wait until the open
 * box closes. ShowMessageBox passes MessageBoxOptions.DefaultDesktopOnly and returns
 * MessageBoxResult.None if MessageBox.Show throws. ShowTextOnly shows an OK box with no icon and
 * discards the result.
 */
using System.Windows;

namespace Infrastructure.Exceptions
{
    public static class MessageService
    {
        private static readonly object m_sync = new object();

        public static MessageBoxResult ShowMessageBox(string messageBoxText, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.OK)
        {

            lock (m_sync)
            {
                var result = MessageBoxResult.None;

                try
                {
                    return MessageBox.Show(
                        messageBoxText,
                        caption,
                        button,
                        icon,
                        defaultResult,
                        MessageBoxOptions.DefaultDesktopOnly);
                }
                catch
                {
                    return result;
                }
            }
        }

        public static void ShowTextOnly(string messageBoxText, string caption)
        {
            // The lock is re-entrant for the same thread, so ShowMessageBox can take it again
            // without deadlocking.
            lock (m_sync)
            {
                ShowMessageBox(messageBoxText, caption);
            }
        }
    }
}
