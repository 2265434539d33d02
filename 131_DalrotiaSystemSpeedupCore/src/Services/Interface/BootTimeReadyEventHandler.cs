/*
 * Handler signature for the BootTimeReady event that IBootTimeBackend raises.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void BootTimeReadyEventHandler(object sender, BootTimeReadyEventArgs e);
}
