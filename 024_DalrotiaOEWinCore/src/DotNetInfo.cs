/*
 * Asks a native helper library for the highest installed .NET version string. It returns an empty
 * string when the library is missing or the call fails. Instance lazily creates one shared
 * DotNetInfo, and any IDotNetInfo assigned to it is returned to later callers instead.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    public class DotNetInfo : IDotNetInfo
    {
        private static readonly Lazy<ILogger> Logger =
            new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private static IDotNetInfo instance;

        public static IDotNetInfo Instance
        {
            get
            {
                return instance ?? (instance = new DotNetInfo());
            }
            set
            {
                instance = value;
            }
        }

        internal class NativeMethods
        {
            [DllImport("Dalrotia.OE.NativeCore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern void DotNet_GetHighestVersionInstalled(StringBuilder version, int length);
        }
        public string GetHighestVersionInstalled()
        {
            try
            {
                // The native function writes a Unicode string into this 255-character buffer, and
                // the same capacity is passed as its length.
                var version = new StringBuilder(255);
                NativeMethods.DotNet_GetHighestVersionInstalled(version, 255);
                return version.ToString();
            }
            catch(DllNotFoundException dllex )
            {
                Logger.Value.Warn("An DllNotFoundException occured in NativeMethods.GetHighestVersionInstalled: '{0}'", dllex.ToString());
            }
            catch (Exception ex)
            {
                Logger.Value.Error(ex, "An Error occured in NativeMethods.GetHighestVersionInstalled");
            }

            // This line is reached only after a logged failure: a missing DLL is logged as a
            // warning and any other exception as an error.
            return string.Empty;
        }

    }
}
