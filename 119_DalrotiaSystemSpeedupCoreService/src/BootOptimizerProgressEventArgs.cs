/*
 * Callback signatures for the boot optimizer's lifecycle: a new item to display, progress, start
 * and finish; all but the start handler receive an argument object.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void BootOptimizerDisplayNewItemEventHandler(BootOptimizerDisplayNewItemArgs args);
    public delegate void BootOptimizerProgressEventHandler(BootOptimizerProgressEventArgs e);
    public delegate void BootOptimizerStartedEventHandler();
    public delegate void BootOptimizerFinishedEventHandler(BootOptimizerFinishedEventArgs e);
    
}
