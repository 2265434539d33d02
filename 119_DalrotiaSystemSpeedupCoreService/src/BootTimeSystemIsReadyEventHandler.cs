/*
 * Callback signature taking a sender and arguments that carry a session id.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void BootTimeSystemIsReadyEventHandler(object sender, BootTimeSystemIsReadyEventArgs e);
}
