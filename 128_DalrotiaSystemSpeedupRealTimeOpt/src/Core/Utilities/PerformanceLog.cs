/*
 * Offers a performance-logging surface whose constructor and methods all have empty bodies. The
 * name passed to the constructor is ignored, and calls such as the timer pair around a registry
 * reload do no work. The public static KnowledgeBase field is not read inside this class.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using System.Runtime.CompilerServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public class PerformanceLog
    {
        public static IKnowledgeBase KnowledgeBase;
        public PerformanceLog(string name) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogCPU(byte freqBase, int freq, long idle, long busy, long stall) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LogEvent() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StartLogTimer() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StopLogTimer() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogBoostValue(double boost) { }

    }
}
