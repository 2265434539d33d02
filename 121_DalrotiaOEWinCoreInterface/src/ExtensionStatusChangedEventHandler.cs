/*
 * Declares the handler signature for extension status change events, taking
 * ExtensionStatusChangedEventArgs.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public delegate void ExtensionStatusChangedEventHandler(object sender, ExtensionStatusChangedEventArgs e);
}
