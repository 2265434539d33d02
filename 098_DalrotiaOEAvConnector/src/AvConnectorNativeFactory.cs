/*
 * Asks the native layer for an object implementing interface T, keyed by T's GUID and a module
 * path, and wraps the returned COM pointer in a CppInterface<T>. A zero pointer gives null instead
 * of a wrapper.
 */
namespace Dalrotia.OE.AvConnector
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using Dalrotia.OE.WinCore.Interface.ComHelpers;

    internal class AvConnectorNativeFactory<T> where T : class
    {
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        internal static CppInterface<T> CreateInstance(string path)
        {
            var ptrInterface = AvConnectorNativeMethods.CreateInstance(typeof(T).GUID, path);
            if (ptrInterface == IntPtr.Zero)
            {
                return null;
            }

            // The as cast yields null when the object lacks T, so the wrapper can then hold null.
            var managedInterface = Marshal.GetObjectForIUnknown(ptrInterface) as T;
            return new CppInterface<T>(managedInterface);
        }
    }
}
