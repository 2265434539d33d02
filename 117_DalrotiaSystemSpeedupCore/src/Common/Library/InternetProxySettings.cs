using System;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
  {
  /// <summary>
  /// Reads the proxy settings Windows holds for the browser through WinINet and hands them back
  /// through ref parameters.
  /// </summary>
  public class InternetProxySettings
    {   
	// option used to query the proxy settings
    public const uint INTERNET_OPTION_PROXY = 38;

	// we need this to check the output of the last error
	public const uint ERROR_INSUFFICIENT_BUFFER = 122;
	
    /// <summary>
    /// SetLastError must stay true, or Marshal.GetLastWin32Error below would not see the error code
    /// this call sets.
    /// </summary>
    [DllImport("wininet.dll",
	           EntryPoint = "InternetQueryOption",
	           SetLastError = true)]
	private static extern bool InternetQueryOption(IntPtr hInternet,
            uint dwOption,
            IntPtr lpBuffer,
            ref int lpdwBufferLength);

    /// <summary>
    /// On any false return the ref arguments keep whatever values the caller passed in.
    /// </summary>
    public static bool GetIEProxySettings(ref uint proxyType, ref string proxyServer, ref string proxyBypass)
        {
        // according to msdn, this call will fail if the buffer is too small
		// and will return in the last error the needed size, it will fail though because
		// the first parameters are zero/null
        int bufferLen = 0;
        // A null handle asks for the global settings; the zero-length buffer makes the call fail
        // and write the needed size into bufferLen.
        InternetQueryOption(IntPtr.Zero, InternetProxySettings.INTERNET_OPTION_PROXY, IntPtr.Zero, ref bufferLen);
        // Read straight after the call, before any other interop call can replace the last error.
        int errCode = Marshal.GetLastWin32Error();
        // Any other error means no buffer size was learned, so allocating would be pointless.
        if (InternetProxySettings.ERROR_INSUFFICIENT_BUFFER != errCode)
            {
            // something went really wrong
            Log.Error(LogModule.SystemSpeedup, String.Format("InternetQueryOption failed with error {0}", errCode));
            return false;
            }
        try
            {
            // now we know the size, allocate memory for the structure
            IntPtr proxyInfoPtr = Marshal.AllocCoTaskMem(bufferLen);
            // request the proxy info
            if (InternetQueryOption(IntPtr.Zero,
	                                INTERNET_OPTION_PROXY,
	                                proxyInfoPtr,
	                                ref bufferLen))
                {
                // put it into the desired structure
                INTERNET_PROXY_INFO internetProxyInfo;
                internetProxyInfo = (INTERNET_PROXY_INFO)Marshal.PtrToStructure(proxyInfoPtr, typeof(INTERNET_PROXY_INFO));
                // expose values to calling method
                proxyType = internetProxyInfo.ProxyType;
                proxyServer = internetProxyInfo.ProxyServer;
                proxyBypass = internetProxyInfo.proxyBypass;
                }
            // and don't forget to free the memory
            Marshal.FreeCoTaskMem(proxyInfoPtr);
            return true;
            }
        catch (Exception ex)
            {
            // some error occured...
            Log.Error(LogModule.SystemSpeedup, "Exception while reading internet proxy settings: " + ex.Message);
            return false;
            }
        }
	}
  }
