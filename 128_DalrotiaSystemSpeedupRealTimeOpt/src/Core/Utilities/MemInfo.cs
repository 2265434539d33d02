namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public struct MemInfo
    {
        /// <summary>
        /// All four are raw byte counts; ProcInfo divides them by 1048576 to get MB.
        /// </summary>
        public ulong wsTotal; //memory in bytes
        public ulong wsPrivate; //memory in bytes
        public ulong wsShareable; //memory in bytes
        public ulong wsShared; //memory in bytes
    }
}
