/*
 * Sender-and-arguments callback carrying DeletionFinishedEventArgs; the file shredder events
 * expose it as OnFinished.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void FinishedEventHandler(object sender, DeletionFinishedEventArgs args);
}
