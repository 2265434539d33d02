/*
 * Chooses a CPU affinity mask from a table of usage stages, where each stage holds masks that it
 * rotates through over time. Init sizes the table, and SetStage and SetFallbackMask must fill it
 * before the first Update. Each Update scales the usage to the cores of the last chosen stage and
 * feeds a 32-sample average that drives rotation. It then picks the lowest stage whose MaxUsage
 * covers the usage, dropping at most one stage per call, and publishes that stage's mask in
 * CurrentAffinityMask.
 */
using System;
using System.Linq;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities {
internal class AffinityMaskSelector {

    public class UsageStage {
        public int PhysicalCoresInUse;
        public float MaxUsage;
        public ulong[] CyclicMask;

        public UsageStage(float maxUsage, int cycles, int physicalCoresInUse) {
            MaxUsage = maxUsage;
            PhysicalCoresInUse = physicalCoresInUse;
            CyclicMask = new ulong[cycles];
        }
    }

    /// <summary>
    /// The cycles value also serves as the physical core count used to scale usage, and _lastStage
    /// starts at the top stage.
    /// </summary>
    public void Init(int stages, int cycles) {
        _physicalCores = cycles;
        _maskCycles = cycles;
        _usageToMask = new UsageStage[stages];
        _lastStage = _usageToMask.Length - 1;
    }

    public void SetStage(int stageIndex, UsageStage stage) {
        _usageToMask[stageIndex] = stage;
    }

    public void SetFallbackMask(ulong mask) {
        _allCoresMask = mask;
    }

    public void Update(float cpuUsage) {
        // Example: usage 10 with 8 physical cores and 2 cores in the last stage gives 10*8/2 = 40,
        // which is the load those 2 cores carry.
        float estimatedPhysicalCpuUsage = ((cpuUsage * _physicalCores)/_usageToMask[_lastStage].PhysicalCoresInUse);
        _history.Add(estimatedPhysicalCpuUsage);

        float estimatedCpuUsage = _history.AccumulatedHistory();
        _maskCycleCount += estimatedCpuUsage;

        // With an average of 40, the count passes 1000 after 25 updates and the mask moves to the
        // next cycle, wrapping back to 0 after _maskCycles.
        if(_maskCycleCount >= _maskCyclesSwitchThreshhold) {
            _maskCycleCount = 0;
            _currentMaskCycle = ++_currentMaskCycle % _maskCycles;
        }

        for (int i = 0; i < _usageToMask.Length; i++) {
            if (cpuUsage <= _usageToMask[i].MaxUsage) {
                // A stage below the last one is not taken directly; the choice becomes the stage
                // just below the last, so the stage falls one step per update but rises at once.
                if(i < _lastStage) {
                    i = Math.Max(0, _lastStage - 1);
                }
                    
                var cyclicMask = _usageToMask[i].CyclicMask[_currentMaskCycle];
                // When the new mask shares no core with the previous one, a zero sample lowers the
                // average and slows the next rotation.
                if ((_lastAffinity & cyclicMask) == 0) {
                    _history.Add(0);
                }
                _lastStage = i;
                _lastAffinity = cyclicMask;
                CurrentAffinityMask = cyclicMask;
                return;
            }
        }

        // Usage above every stage's MaxUsage selects the all-cores mask and resets _lastStage to
        // the top stage.
        _lastStage = _usageToMask.Length - 1;
        CurrentAffinityMask = _allCoresMask;
    }

    public ulong CurrentAffinityMask { get; private set; }

    public void PrintMaskLayout() {
        LogLine($"_maskCycleCount: {_maskCycleCount}");
        LogLine($"_currentMaskCycle: {_currentMaskCycle}");
        LogLine($"_lastStage: {_lastStage}");
        LogLine($"_maskCycles: {_maskCycles}");
        LogLine($"_maskCyclesSwitchThreshhold: {_maskCyclesSwitchThreshhold}");

        for (int i = 0; i < _usageToMask.Length; i++) {
            var maskCycles = _usageToMask[i];
            // Each mask prints as 64 binary digits, with the highest bit first.
            LogLine($"{i}: {maskCycles.MaxUsage} =>\n\t{string.Join("\n\t", maskCycles.CyclicMask.Select(cm => Convert.ToString((long) cm, 2).PadLeft(64,'0')))}");
        }
    }

    private void LogLine(string msg) {
        Console.WriteLine(msg);
    }

    private int _maskCycles;
    private const float _maskCyclesSwitchThreshhold = 1e3f;
    private float _maskCycleCount = 0.0f;
    private int _currentMaskCycle;
    private UsageStage[] _usageToMask;
    private ulong _allCoresMask;
    private int _physicalCores;
    private int _lastStage;
    private ulong _lastAffinity;

    /// <summary>
    /// Ring buffer of the last 32 samples; AccumulatedHistory is their mean, and it is 0 while the
    /// buffer is empty because the divisor is at least 1.
    /// </summary>
    private class UsageHistory {
        public void Add(float usage) {
            _usageHistory[_addIndex] = usage;
            if(++_addIndex >= _size) {
                _addIndex = 0;
            }
            _count = Math.Min(++_count, _size);
        }
        public float AccumulatedHistory() {
            float acc = 0;
            for(int i = 0; i < _count; i++) {
                acc += _usageHistory[i];
            }
            return acc / Math.Max(1, _count);
        }

        private int _addIndex = 0;
        private int _count = 0;
        private const int _size = 32;
        private float[] _usageHistory = new float[_size];
    }
    private UsageHistory _history = new UsageHistory();
}
}
