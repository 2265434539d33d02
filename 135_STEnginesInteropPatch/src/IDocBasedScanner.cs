/*
 * COM interface bound through IUnknown; PreserveSig makes each method return its HRESULT as an int
 * rather than throw. Scan yields a result handle through its out parameter, which is then passed
 * to FreeScanResult. Slots follow declaration order, so the IStream overloads must stay last.
 */
using System;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {

    [Guid( "125A3987-8DA9-4B72-BF83-093C31F6DC3D" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    internal interface IDocBasedScanner {
        [PreserveSig]
        int Initialize( IntPtr scanInitParameters );

        [PreserveSig]
        int Scan( IntPtr scanRunParameters, int scanId, IntPtr scanResult, out IntPtr scanResultHandle );

        [PreserveSig]
        int FreeScanResult( IntPtr scanResultHandle );

        [PreserveSig]
        int Cancel( int scanId );

        [PreserveSig]
        int RemoveCancellation( int cancellationId );

        [PreserveSig]
        int Initialize( System.Runtime.InteropServices.ComTypes.IStream scanInitParameters );

        [PreserveSig]
        int Scan( System.Runtime.InteropServices.ComTypes.IStream scanRunParameters, int scanId, IntPtr scanResult, out IntPtr scanResultHandle );
    }
}
