/*
 * Runs a defragmentation described by DefragArgs, can be stopped, and reports progress through
 * ProgressChanged.
 */
using System.ComponentModel;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IDefragService
    {
        DefaultResponse Defrag(DefragArgs defragArgs);

        DefaultResponse Stop();

        event ProgressChangedEventHandler ProgressChanged;
    }
}
