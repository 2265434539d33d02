/*
 * Single progress event carrying DefragmenterProgressEventArgs through the standard EventHandler
 * pattern.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDefragmenterServiceEvents
    {
        event EventHandler<DefragmenterProgressEventArgs> OnProgress;
    }
}
