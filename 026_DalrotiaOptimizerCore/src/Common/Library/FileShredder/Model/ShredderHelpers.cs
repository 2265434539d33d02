// Shredder parts that the Optimizer code calls and no first-commit file declares, written from their callers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators
{
    /// <summary>The registered random generators; the shredder's passes draw from the selected one.</summary>
    public class PseudoRNDMGenManager
    {
        private static readonly PseudoRNDMGenManager instance = new PseudoRNDMGenManager();
        private readonly Dictionary<Guid, PseudoRNDMGen> _generators = new Dictionary<Guid, PseudoRNDMGen>();

        public static PseudoRNDMGenManager Instance => instance;

        public Guid SelectedPsRNDMGenGuid { get; private set; }

        public PseudoRNDMGen GetSelectedRNDMGen()
        {
            lock (_generators) return _generators.TryGetValue(SelectedPsRNDMGenGuid, out var gen) ? gen : null;
        }

        /// <summary>Registers the generator in place of any earlier one of its type; toUse selects it.</summary>
        public void RegisterPseudoRNDMGenerators(PseudoRNDMGen generator, bool toUse)
        {
            if (generator == null) return;
            lock (_generators)
            {
                var sameType = new List<Guid>();
                foreach (var pair in _generators)
                    if (pair.Value.GetType() == generator.GetType()) sameType.Add(pair.Key);
                sameType.ForEach(g => _generators.Remove(g));
                _generators[generator.PseudoRNDMGenGuid] = generator;
            }
            if (toUse) SelectedPsRNDMGenGuid = generator.PseudoRNDMGenGuid;
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    /// <summary>Moves a file to the recycle bin through the shell (shell32 SHFileOperation, a Windows host API).</summary>
    public static class ShRecycleBin
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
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

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT op);

        public static void MoveToRecycleBin(string path)
        {
            // FO_DELETE with FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI
            var op = new SHFILEOPSTRUCT { wFunc = 3, pFrom = path + '\0' + '\0', fFlags = 0x40 | 0x10 | 0x4 | 0x400 };
            var result = SHFileOperation(ref op);
            if (result != 0) throw new System.IO.IOException("SHFileOperation failed: " + result, result);
        }
    }
}

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>Drive facts the shredder asks for. Whether a drive is an SSD is a Windows device query: this stand-in reports none.</summary>
    public static class DiskInfo
    {
        public static bool IsSSD(char driveLetter) => false;

        /// <summary>The distinct drive letters of the files that lie on an SSD.</summary>
        public static System.Collections.Generic.IEnumerable<char> SelectUniqueSSDDrives(System.Collections.Generic.IEnumerable<string> fileNames) =>
            System.Linq.Enumerable.Where(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(fileNames, f => char.ToUpperInvariant(System.IO.Path.GetFullPath(f)[0]))), IsSSD);
    }
}
