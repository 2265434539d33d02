/*
 * Three int fields with Pack = 1 and sequential layout, so each record is exactly twelve bytes.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TFSItem
    {
        public int Id;
        public int Parent; // id of parent
        public int Name;
    }

}
