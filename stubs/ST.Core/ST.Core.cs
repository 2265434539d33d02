// Stand-in for the vendor ST engine's core library (ST.Core, ST.Core.IO, ST.Core.Net): the
// argument checks, the scan-target descriptions the patch scanner accepts (carried as given),
// a COM IStream over a .NET stream, and the pinning of data handed to the engine.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ST.Core
{
    public static class Argument
    {
        public static void NotNull(object value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
        }
    }

}

namespace ST.Engines
{
    /// <summary>The engine's token for resuming a scan; holds raw bytes.</summary>
    public sealed class CompletionToken
    {
        private readonly byte[] _value;
        public CompletionToken(byte[] value) { _value = value; }
        public byte[] GetValue() => _value;
    }

    public sealed class License { }
    public sealed class Credential { }
    public sealed class ActiveDirectoryOrganizationalUnit { }
    public sealed class HostedOfflineImage { }
    public sealed class OfflineWorkstationImage { }
}

namespace ST.Engines.Interop
{
    /// <summary>Pins managed data handed to the engine until disposed.</summary>
    public sealed class GCHandleHolder : IDisposable
    {
        private readonly System.Collections.Generic.List<GCHandle> _handles = new System.Collections.Generic.List<GCHandle>();

        /// <summary>The address of the pinned string's characters or array's elements; zero for null.</summary>
        public IntPtr Pin(object value)
        {
            if (value == null) return IntPtr.Zero;
            var handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            _handles.Add(handle);
            return handle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            _handles.ForEach(h => h.Free());
            _handles.Clear();
        }
    }
}

namespace ST.Core.Net
{
    public sealed class IPRange { }
    public sealed class IPAddressRangeInfo { }
    public sealed class IPAddressInfo { }
    public sealed class HostNameInfo { }
    public sealed class LocalSubnetInfo { }
}

namespace ST.Core.IO
{
    /// <summary>COM IStream over a .NET stream, for the engine's stream-based calls.</summary>
    public sealed class IStreamOnStream : IStream
    {
        private readonly Stream _stream;
        public IStreamOnStream(Stream stream) { _stream = stream; }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            var n = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            var pos = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize) => _stream.SetLength(libNewSize);

        public void Stat(out STATSTG pstatstg, int grfStatFlag) => pstatstg = new STATSTG { type = 2, cbSize = _stream.Length };

        public void Commit(int grfCommitFlags) => _stream.Flush();
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void Revert() => throw new NotSupportedException();
        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
        public void Clone(out IStream ppstm) => throw new NotSupportedException();
    }
}
