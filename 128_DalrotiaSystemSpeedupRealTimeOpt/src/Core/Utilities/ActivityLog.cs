/*
 * Holds logging hooks for triggers, optimizations and strategies whose bodies are all empty, so
 * calls to them do no work.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using System;
using System.Runtime.CompilerServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public static class ActivityLog
    {
        #region Log

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogTrigger(Type t) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogOptimization<T>(Type t, ProcInfo proc, T param) { }

        /// <summary>
        /// Returns null, so any caller that uses the returned entry needs a null check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IActivityLogEntry LogStrategy(Type t) { return null; }

        #endregion Log
    }
}
