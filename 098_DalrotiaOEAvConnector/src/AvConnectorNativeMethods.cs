#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Dalrotia.OE.AvConnector
{
    internal class AvConnectorNativeMethods
    {
        /// <summary>
        /// Unicode marshalling passes path as a UTF-16 string to the native export.
        /// </summary>
        [DllImport("Dalrotia.OE.AvConnectorNative.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateInstance(Guid guid, string path);
    }
}
