/*
 * Declares a COM interface, identified by its GUID, for checking, downloading and installing
 * updates, together with the integer codes its calls return.
 */
using System;
using System.Runtime.InteropServices;

namespace SpeedupInterface
{
    /// <summary>
    /// OK and NO_UPDATE_AVAILABLE share the value 0, so a 0 means success from Download or Install
    /// but no update from Check.
    /// </summary>
    enum SwmRetVals
    {
        OK = 0,
        ERROR = -1,
        NO_UPDATE_AVAILABLE = 0,
        UPDATE_AVAILABLE = 1
    };

    [ComImport, Guid("48FB8819-8C47-4394-9CBD-24008F59CF12")]
    public interface IProductUpdater
    {
        [DispId(201)] 
        int Check();
        string UpdateFile { [DispId(202)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(203)] 
        int Download([MarshalAs(UnmanagedType.BStr), In] string tempdir);
        [DispId(204)]
        int Install([In] int verysilent);
        [DispId(205)] 
        [return: MarshalAs(UnmanagedType.BStr)]
        string LastError();
    };

}
