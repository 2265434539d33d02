/*
 * Declares a COM interop view of a shortcut object, exposing its full path as read-only and its
 * target path and working directory as read-write strings, each reached through a fixed dispatch
 * id.
 */
namespace IWshRuntimeLibrary
{
    #region Using Directives

    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    #endregion
    
    /// <summary>
    /// ComImport means no managed code implements this interface; an instance comes from casting a
    /// COM object, and FullName is marked as the default member.
    /// </summary>
    [ComImport]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }
        
        /// <summary>
        /// Strings cross the COM boundary as BSTRs in both directions; setters pass them in only.
        /// </summary>
        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] [DispId(1005)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: MarshalAs(UnmanagedType.BStr)][param: In] [DispId(1005)] set; }

        [DispId(1007)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] [DispId(1007)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: MarshalAs(UnmanagedType.BStr)][param: In] [DispId(1007)] set; }
    }
}
