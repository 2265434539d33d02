/*
 * Declares callback delegate types that unmanaged code can call as cdecl function pointers, plus a
 * disposable interface for starting, stopping and polling a volume defragmentation, which reports
 * progress, stage changes, completion and release through events.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Defragmenter = Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnProgressHandler(int progressPermille);

    // fire back the stage number
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnNextStageHandler(Defragmenter.StageType stage);

    /// <summary>
    /// The text parameter is marshaled from a null-terminated UTF-16 string into a managed string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnLogHandler([MarshalAs(UnmanagedType.LPWStr)] string text);

    public interface IDefragDll : IDisposable
    {
        event OnProgressHandler OnProgress;

        event OnNextStageHandler OnNextStage;

        event Action OnFinished;

        event Action OnReleased;

        bool IsBusy();

        /// <summary>
        /// Omitted arguments select drive C, full mode and debug level zero.
        /// </summary>
        bool Start(char volume = 'C', Defragmenter.DefragmenterMode mode = Defragmenter.DefragmenterMode.Full, int dbgLevel = 0);

        void Stop();

        string GetStatistics(DefragStatistics stat);
    }
}
