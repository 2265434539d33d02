/*
 * Exposes defragmenter progress as a standard generic EventHandler event.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IDefragmenterServiceEvents
    {
        event EventHandler<DefragmenterProgressEventArgs> OnProgress;
	}
}
