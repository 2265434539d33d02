// The COM interface declarations of the AV product's native plug-in DLL
// (Dalrotia.OE.AvConnectorNative.dll, a Windows host part absent here) that the AV connector (098) calls;
// only the called members. The GUIDs are this build's own: the native DLL that would answer to them is not in the repository.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrotia.OE.AvConnector.Interface
{
    /// <summary>Reads the strings of an AV resource DLL.</summary>
    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStringResourceReader
    {
        /// <summary>False when the buffer is too small; bufferSize then holds the size needed.</summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        bool LoadString(int id, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref int bufferSize);
    }
}

namespace Dalrotia.OE.AvConnector.Interface
{
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGuard
    {
        AvModuleStatus GetStatus();

        void SetStatus(AvModuleStatus status);
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWebGuard
    {
        AvModuleStatus GetStatus();
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFirewall
    {
        AvModuleStatus GetStatus();
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMailGuard
    {
        AvModuleStatus GetStatus();
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E06"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGeneralPlugin
    {
        /// <summary>A PluginGeneralVersionData in native memory.</summary>
        IntPtr GetGeneralInfo();

        ushort GetSystrayStatus();

        ushort GetProductId();
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILicensePlugin
    {
        LicenseType GetLicenseType();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLicenseNumber();

        DateTime GetLicenseExpirationDate();
    }

    [ComImport, Guid("5B0E4B52-6C1A-4E0B-9B7E-0A6F7C1D2E08"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUpdatePlugin
    {
        /// <summary>A PluginUpdateData in native memory, or zero.</summary>
        IntPtr GetUpdateData();
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PluginGeneralVersion
    {
        public ushort Maj;
        public ushort Min;
        public ushort Rev;
        public ushort Bld;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PluginGeneralDate
    {
        public ushort Year;
        public ushort Month;
        public ushort Day;
        public ushort Hour;
        public ushort Min;
        public ushort Sec;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PluginVersionInfo
    {
        public PluginGeneralVersion Version;
        public PluginGeneralDate Date;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PluginGeneralVersionData
    {
        public PluginVersionInfo Product;
        public PluginVersionInfo Vdf;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PluginUpdateData
    {
        public FILETIME LastUpdate;
    }
}
