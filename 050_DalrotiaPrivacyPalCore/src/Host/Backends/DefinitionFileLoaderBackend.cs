/*
 * Wraps native definition-file loading and expansion calls behind IDefinitionFileLoaderBackend and
 * turns the native UTF-16 string pointers into managed strings. Both methods take the same
 * instance lock, so one instance never runs two native calls at once. content is only replaced
 * when the native call reports success.
 */
using System;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class DefinitionFileLoaderBackend : IDefinitionFileLoaderBackend
    {
        private readonly object _lock = new object();

        public bool Load(ref string content, string filename, string section)
        {
            lock (_lock)
            {
                IntPtr ptr;
                if (!ApiSdfLoader.SdfLoaderV1Load(filename, section, out ptr))
                {
                    return false;
                }

                // The text is read into a managed string before SdfLoaderV1Unload is called. On a
                // failed load, content keeps the value it had before.
                content = Marshal.PtrToStringUni(ptr);
                ApiSdfLoader.SdfLoaderV1Unload();

                return true;
            }
        }

        public bool Expand(ref string content, int session)
        {
            lock (_lock)
            {
                // Marshal string into pinvoke
                var ptr = Marshal.StringToHGlobalUni(content);
                try
                {
                    IntPtr outPtr;
                    if (ApiSdfLoader.SdfLoaderV1Expand(ptr, out outPtr, session))
                    {
                        content = Marshal.PtrToStringUni(outPtr);

                        // unload environment caching when calling function with nullptr
                        ApiSdfLoader.SdfLoaderV1Expand(IntPtr.Zero, out outPtr, 0);

                        return true;
                    }

                    return false;
                }
                finally
                {
                    // The input buffer from StringToHGlobalUni is released on every path: success,
                    // failure or exception.
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }
    }
}
