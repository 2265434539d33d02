/*
 * Wraps a COM object so that a using block releases it: Dispose passes the held reference to
 * Marshal.ReleaseComObject, and Object exposes it until then.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.WinCore.Interface.ComHelpers
{
    public sealed class CppInterface<T> : IDisposable
    {
        private readonly T cppInterface;

        public CppInterface(T cppInterface)
        {
            this.cppInterface = cppInterface;
        }

        public T Object => cppInterface;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void Dispose()
        {
            Marshal.ReleaseComObject(cppInterface);
        }
    }
}
