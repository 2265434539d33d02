/*
 * Settable status text, message text and WPF image describing a launcher notification.
 */
namespace Dalrotia.OE.UiCore
{
    using System.Windows.Media;

    public interface ILauncherUiNotification
    {
        string Status { get; set; }

        string Message { get; set; }

        ImageSource Icon { get; set; }
    }
}
