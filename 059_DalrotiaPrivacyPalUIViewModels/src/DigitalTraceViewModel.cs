/*
 * Declares a delegate type whose handlers receive the changed DigitalTraceListItem as sender.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public delegate void DigitalTraceListItemChangedEventHandler(DigitalTraceListItem sender);
}
