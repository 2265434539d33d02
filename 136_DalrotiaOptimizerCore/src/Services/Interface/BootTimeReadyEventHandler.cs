/*
 * Delegate type behind the BootTimeReady event of IBootTimeBackend.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public delegate void BootTimeReadyEventHandler(object sender, BootTimeReadyEventArgs e);
}
