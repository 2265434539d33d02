// The base of the shredder's deletion methods, with the pass delegate and the safety levels, which the
// methods and the factory use and no SystemSpeedup file declares (the Optimizer's 026 has its own copy).
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public delegate void DeletionMethodPassFunc(byte[] buffer, object value);

    public enum SafetyMode { Basic, Military }

    /// <summary>A way to wipe data: a fixed sequence of passes, each writing a pattern over the whole data.</summary>
    [Serializable]
    public abstract class DeletionMethod
    {
        public delegate void ProgressEventHandler(long fileSize, int passes, long remainingData);

        public event ProgressEventHandler Progress;

        public abstract ShredderMethods ShredderMethod { get; }
        public abstract int MethodPasses { get; }
        public abstract DeletionMethodPass[] AllPasses { get; }

        public SafetyMode Mode => DeletionMethodFactory.ShredderMethodSafetyLevel(ShredderMethod);

        public bool IsCanceled { get; private set; }

        /// <summary>Overwrites the stream from its start (at most deletionLength bytes) once per pass.</summary>
        public void OverwriteWithPasses(Stream stream, long deletionLength, PseudoRNDMGen psRNMDGen)
        {
            var allPasses = AllPasses;
            var length = Math.Min(stream.Length, deletionLength);
            var buffer = new byte[Math.Min(6 * 1024 * 1024, length)];
            for (var pass = 0; pass < MethodPasses && !IsCanceled; ++pass)
            {
                stream.Seek(0, SeekOrigin.Begin);
                allPasses[pass].Execute(buffer, psRNMDGen);
                for (var remaining = length; remaining > 0 && !IsCanceled;)
                {
                    var count = (int)Math.Min(remaining, buffer.Length);
                    stream.Write(buffer, 0, count);
                    stream.Flush();
                    remaining -= count;
                    Progress?.Invoke(length, pass, remaining);
                }
            }
        }

        /// <summary>Repeats the pass's byte pattern over the buffer.</summary>
        public static void WriteConstantBuffer(byte[] buffer, object value)
        {
            var values = (byte[])value;
            for (var i = 0; i < buffer.Length; ++i)
                buffer[i] = values[i % values.Length];
        }

        public static void WriteRandom(byte[] buffer, object value)
        {
            ((PseudoRNDMGen)value).NextBytes(buffer);
        }

        public void Reset() => IsCanceled = false;

        public void Cancel() => IsCanceled = true;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    /// <summary>Moves a file to the recycle bin through the shell (shell32 SHFileOperation, a Windows host API).</summary>
    public static class ShRecycleBin
    {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT op);

        public static void MoveToRecycleBin(string path)
        {
            // FO_DELETE with FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI
            var op = new SHFILEOPSTRUCT { wFunc = 3, pFrom = path + "\0\0", fFlags = 0x40 | 0x10 | 0x4 | 0x400 };
            var result = SHFileOperation(ref op);
            if (result != 0)
                throw new IOException("SHFileOperation failed: " + result, result);
        }
    }
}
