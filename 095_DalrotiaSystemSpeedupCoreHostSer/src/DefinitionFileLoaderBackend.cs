// The definition-file loader the worker's scanners (123: privacy category mapping, one-click mapping), the
// exclusions and the privacy backend resolve, registered nowhere in SystemSpeedup. After PrivacyPal's first-commit
// DefinitionFileLoaderBackend (050, built there, for its own interface) with the winapp2 reader of the Optimizer host's (030).
// The .sdf files are decoded and expanded by the product's native library (a Windows host part).
using System;
using System.IO;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>All calls are serialized on one lock around the native loader.</summary>
    public class DefinitionFileLoaderBackend : IDefinitionFileLoaderBackend
    {
        private readonly object _lock = new object();

        public bool Load(ref string content, string filename, string section)
        {
            lock (_lock)
            {
                if (!ApiSdfLoader.SdfLoaderV1Load(filename, section, out var ptr))
                    return false;
                content = Marshal.PtrToStringUni(ptr);
                ApiSdfLoader.SdfLoaderV1Unload();
                return true;
            }
        }

        public bool Expand(ref string content, int session)
        {
            lock (_lock)
            {
                var ptr = Marshal.StringToHGlobalUni(content);
                try
                {
                    if (!ApiSdfLoader.SdfLoaderV1Expand(ptr, out var outPtr, session))
                        return false;
                    content = Marshal.PtrToStringUni(outPtr);
                    ApiSdfLoader.SdfLoaderV1Expand(IntPtr.Zero, out outPtr, 0); // unloads the environment cache
                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        public bool LoadWinApp2(ref string content, string filename, Winapp2CleanerType cleanerType)
        {
            if (!File.Exists(filename))
                return false;
            content = File.ReadAllText(filename);
            return true;
        }
    }
}
