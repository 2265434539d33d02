/*
 * Builds the affinity stage table at type initialization and exposes one shared selector through
 * UpdateCpuUsage and GetAffinity. Core masks come from GetLogicalProcessorInformationEx; when that
 * yields no cores, masks are laid out from Environment.ProcessorCount with an assumed
 * threads-per-core. GenerateMasks does the stage sizing for both paths. Stage k uses 2^k physical
 * cores, capped at the core count, with a usage ceiling of 80% of those threads' share of the CPU.
 * Each stage gets one mask per physical core so that it can rotate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities {

    public static class Processors
    {
        static Processors() {
            _maskSelector = new AffinityMaskSelector();
            if (InitCoreMaskByCores(NativeProcessor.LoadCoreDescriptors()))
                return;
            InitCoreMaskDefaults();
        }

        public static void UpdateCpuUsage(float cpuUsage) => _maskSelector.Update(cpuUsage);

        /// <summary>
        /// Returns the mask last chosen by UpdateCpuUsage; before the first update it is 0.
        /// </summary>
        public static IntPtr GetAffinity() => new IntPtr((long)_maskSelector.CurrentAffinityMask);

        /// <summary>
        /// Returns floor(log2(num)) + 1, or 1 for num &lt;= 1: 8 gives 4 (8, 4, 2, 1) and 6 gives 3
        /// (6, 3, 1).
        /// </summary>
        static private int calcStageCount(int num) {
            if (num <= 1 )
                return 1;
            return calcStageCount(num / 2) + 1;
        }

        static private bool InitCoreMaskByCores(List<CoreDescription> cores) {
            if (cores.Count == 0)
                return false;

            int logicalCores = cores.Sum(c => BitCount(c.Mask));
            int physicalCores = cores.Count;
            // Integer division, so 6 logical processors on 4 cores give 1.
            int threadsPerCore = logicalCores / physicalCores;

            GenerateMasks(physicalCores, logicalCores, threadsPerCore,
                makeMask: (int physicalCoresInThisStage, int logicalCoresInThisStage, int cycle) => {
                    var takeCores = physicalCoresInThisStage;
                    // Stage masks take consecutive cores from the descriptor list. Example: 8
                    // cores, 2 per stage, cycle 5 gives offset 2*(5 % 4) = 2, so cores 2 and 3.
                    // With 6 cores and 4 per stage, 6/4 = 1 keeps the offset at 0, so cores 4 and
                    // 5 are never picked by that stage.
                    var coreOffset = takeCores * (cycle % (physicalCores/physicalCoresInThisStage));
                    // Adds the per-core masks; for non-overlapping masks the sum equals their
                    // bitwise OR.
                    long coresMask = cores.Skip(coreOffset).Take(takeCores).Sum(c => (long)c.Mask);
                    return coresMask;
                },
                makeAllCoresFallbackMask: () => {
                    // ORs together the masks of all reported cores.
                    ulong coresMask = 0;
                    for (int i = 0; i < physicalCores; i++) {
                        coresMask |= cores[i].Mask;
                    }
                    return coresMask;
                });

            return true;
        }

        static private void InitCoreMaskDefaults() {
            int logicalCores = Math.Max(1, Environment.ProcessorCount);
            // No topology is known here, so 2 or any multiple of 4 logical processors are taken as
            // two threads per core: 12 gives 6 cores, while 6 gives 6 cores of one thread each.
            int threadsPerCore = (logicalCores == 2 || (logicalCores % 4 == 0)) ? 2 : 1;

            GenerateMasks(logicalCores / threadsPerCore, logicalCores, threadsPerCore,
                makeMask: (int physicalCoresInThisStage, int logicalCoresInThisStage, int cycle) => {
                    // Sets the low n bits for the n threads of the stage, then shifts by whole
                    // blocks of n. Example: 8 logical processors, a 2-thread stage and cycle 3
                    // shift 0b11 by 2*(3 % 4) = 6, giving bits 6 and 7.
                    long singleCoreMask = Enumerable.Range(0, logicalCoresInThisStage).Select(lc => 1L << lc).Sum();
                    int maskShift = logicalCoresInThisStage * (cycle % (logicalCores / logicalCoresInThisStage));
                    return singleCoreMask << maskShift;
                },
                makeAllCoresFallbackMask: () => {
                    // Sets bits 0 through logicalCores - 1.
                    ulong mask = 0;
                    for (int i = 0; i < logicalCores; i++) {
                        mask |= (1UL << i);
                    }
                    return mask;
                });
        }

        /// <summary>
        /// The second argument passed to makeMask is the stage's total thread count, that is cores
        /// times threads per core. Example: 8 logical processors on 4 cores with 2 threads each
        /// give step = 12.5 * 0.8 = 10. That yields three stages of 1, 2 and 4 cores with MaxUsage
        /// 20, 40 and 80, each with 4 rotating masks; usage above 80 falls back to all cores.
        /// </summary>
        static private void GenerateMasks(int physicalCores, int logicalCores, int threadsPerPhysicalCore, 
            Func<int, // cores this stage
            int, // threads per core this stage
            int, // mask cycle
            long> makeMask, Func<ulong> makeAllCoresFallbackMask) {
            int cycles = physicalCores;
            float percentsPerCore = 100.0f / logicalCores;
            float overClockingReserve = (100.0f - 20.0f) / 100.0f;
            float step = percentsPerCore * overClockingReserve;
            int stageCount = calcStageCount(physicalCores);
            _maskSelector.Init(stageCount, cycles);

            for (int stageIndex = 0; stageIndex < stageCount; stageIndex++) {
                // Stages double their core count up to the cap; with 6 cores the stages use 1, 2
                // and 4 cores, so no stage covers all six and usage above the top stage goes to
                // the fallback mask.
                int coresThisStage = Math.Min(physicalCores, 1 << stageIndex);
                int threadsThisStage = coresThisStage * threadsPerPhysicalCore;
                float maxUsage = (threadsThisStage) * step;
                AffinityMaskSelector.UsageStage stage = new AffinityMaskSelector.UsageStage(maxUsage, cycles, coresThisStage);

                for (int cycle = 0; cycle < cycles; cycle++) {
                    stage.CyclicMask[cycle] = (ulong)makeMask(coresThisStage, threadsThisStage, cycle);
                }

                _maskSelector.SetStage(stageIndex, stage);
            }
            _maskSelector.SetFallbackMask(makeAllCoresFallbackMask());
        }

        static public void PrintStatus() => _maskSelector.PrintMaskLayout();

        /// <summary>
        /// Counts set bits by testing each of the 64 positions.
        /// </summary>
        internal static int BitCount(ulong mask) => Enumerable.Range(0, 64).Count(i => ((mask >> i) & 1) == 1); // bit count = logical core count

        private static AffinityMaskSelector _maskSelector;

        private static class NativeProcessor {
            /// <summary>
            /// Fills a 4 KB buffer with one record per physical core and reads each core's mask,
            /// efficiency class and Flags byte. A failed call, a result that fills the whole
            /// buffer, or an exception leaves the list empty or partial. An empty list makes the
            /// static constructor use the defaults.
            /// </summary>
            public static unsafe List<CoreDescription> LoadCoreDescriptors() {
                var cores = new List<CoreDescription>();
                ulong bufSize = 4 * 1024;
                byte[] rawdata = new byte[bufSize];

                fixed (void* info = &rawdata[0]) {
                    try {
                        ulong eax = bufSize;
                        if (GetLogicalProcessorInformationEx(LOGICAL_PROCESSOR_RELATIONSHIP.RelationProcessorCore, info, &eax) && eax < bufSize) {
                            // Records are walked by a fixed step: the header size plus the
                            // PROCESSOR_RELATIONSHIP size, which holds a single GROUP_AFFINITY.
                            ulong recSize = (ulong)(sizeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX) + sizeof(PROCESSOR_RELATIONSHIP));

                            for (ulong index = 0; index <= (eax - recSize); index += recSize) {
                                CoreDescription desc = new CoreDescription();
                                // The relationship payload starts right after the header.
                                PROCESSOR_RELATIONSHIP* rel = (PROCESSOR_RELATIONSHIP *)
                                    ((byte*)info + index + sizeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX));

                                desc.EfficiencyClass = rel->EfficiencyClass;
                                desc.Hyperthreading = rel->Flags != 0;
                                // Only the group-relative mask is kept; the Group field is not
                                // read.
                                desc.Mask = (ulong)(((rel->GroupMask).Mask).ToInt64());

                                cores.Add(desc);
                            }
                        }
                    }
                    catch (Exception) {
                    }
                }
                return cores;
            }

            private class Relationship {
                public object rel;
                public System.Collections.Generic.Dictionary<int, object> subitems = new System.Collections.Generic.Dictionary<int, object>();
            }

            // Structures in the right byte alignment (the default one is 8 bytes, we need 1 byte instead)
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct CACHE_RELATIONSHIP {
                public byte Level;
                public byte Associativity;
                public UInt16 LineSize;
                public UInt32 CacheSize;
                public PROCESSOR_CACHE_TYPE Type;
                public fixed byte Reserved[20];
                public GROUP_AFFINITY GroupMask;
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct GROUP_AFFINITY {
                public IntPtr Mask;
                public UInt16 Group;
                public fixed UInt16 Reserved[3];
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct GROUP_RELATIONSHIP {
                public UInt16 MaximumGroupCount;
                public UInt16 ActiveGroupCount;
                public fixed byte Reserved[20];
                public PROCESSOR_GROUP_INFO GroupInfo;
            }

            public enum LOGICAL_PROCESSOR_RELATIONSHIP {
                RelationProcessorCore,
                RelationNumaNode,
                RelationCache,
                RelationProcessorPackage,
                RelationGroup,
                RelationAll = 0xffff
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct NUMA_NODE_RELATIONSHIP {
                public UInt32 NodeNumber;
                public fixed byte Reserved[20];
                public GROUP_AFFINITY GroupMask;
            }

            private enum PROCESSOR_CACHE_TYPE : uint {
                CacheUnified,
                CacheInstruction,
                CacheData,
                CacheTrace
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct PROCESSOR_GROUP_INFO {
                public byte MaximumProcessorCount;
                public byte ActiveProcessorCount;
                public fixed byte Reserved[38];
                public IntPtr ActiveProcessorMask;
            }

            /// <summary>
            /// With Pack = 1, Flags, EfficiencyClass, the 20 reserved bytes and GroupCount place
            /// GroupMask at byte offset 24.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            private unsafe struct PROCESSOR_RELATIONSHIP {
                public byte Flags;
                public byte EfficiencyClass;
                public fixed byte Reserved[20];
                public UInt16 GroupCount;
                public GROUP_AFFINITY GroupMask;
            }

            /// <summary>
            /// Only the Relationship and Size fields are declared, so sizeof gives the 8-byte
            /// header that precedes each payload.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX
            {
                public LOGICAL_PROCESSOR_RELATIONSHIP Relationship;
                public UInt32 Size;
            }

            [DllImport("kernel32.dll", SetLastError = true)]
            unsafe private static extern bool GetLogicalProcessorInformationEx(LOGICAL_PROCESSOR_RELATIONSHIP lpr,
                 void* info, ulong* length);
        };

        /// <summary>
        /// One physical core as reported by the system; Mask holds its logical processors as bits
        /// within its group.
        /// </summary>
        private struct CoreDescription {
            public bool Hyperthreading;
            public byte EfficiencyClass;
            public ulong Mask;
        }
    }
}
