namespace Dalrotia.Common.Mixpanel.Storage
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// FileStream extension methods for manipulating files opened as streams.
    /// </summary>
    internal static class FileStreamExtensions
    {
        /// <summary>
        /// Removes the opened file.
        /// </summary>
        /// <param name="file">Opened file, must be opened with <see cref="FileShare.Delete"/>.</param>
        public static void Delete(this FileStream file)
        {
            // Marks the file for deletion through its handle; Windows removes it once the last
            // handle closes. The handle needs DELETE access.
            NativeMethods.Delete(file.SafeFileHandle);
        }

        /// <summary>
        /// Moves (renames) the opened file to given path.
        /// </summary>
        /// <param name="file">Opened file, must be opened with <see cref="FileShare.Delete"/>.</param>
        /// <param name="newPath">New path for the file</param>
        public static void Move(this FileStream file, string newPath)
        {
            // note: renaming can be used as part of atomic-write, beware of overwriting the original file!
            NativeMethods.Rename(file.SafeFileHandle, newPath);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Values must match the Win32 FILE_INFO_BY_HANDLE_CLASS numbering.
            /// </summary>
            enum FileInfoByHandleClass : uint
            {
                FileRenameInfo = 3,
                FileDispositionInfo = 4,
            }

            /// <summary>
            /// Fixed length of the FileName buffer in UTF-16 characters, so a target path fits only
            /// within 260 characters.
            /// </summary>
            const int MaxPath = 260;

            /// <summary>
            /// SetLastError lets the parameterless Win32Exception below pick up the native error
            /// code.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "SetFileInformationByHandle", CharSet = CharSet.Unicode, SetLastError = true)]
            static extern bool SetFileInformationByHandle([In] SafeFileHandle hFile, [In] FileInfoByHandleClass fileInformationClass, [In] IntPtr lpFileInformation, [In] int dwBufferSize);

            /// <summary>
            /// Mirrors FILE_DISPOSITION_INFO; setting DeleteFile to true requests deletion on
            /// close.
            /// </summary>
            struct FileDispositionInfo
            {
                // Information to set for FileDispositionInformation and FileDispositionInformationEx (set) calls
                public bool DeleteFile;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            struct FileRenameInfo
            {
                /// <summary>
                /// Left false, so the rename fails when newPath already exists.
                /// </summary>
                public bool ReplaceIfExist;
                /// <summary>
                /// Zero means FileName is taken as a full path.
                /// </summary>
                public IntPtr RootDirectory;

                // the number of bytes of the FileName string, NOT including "\0"; since we are using Unicode, it will be the "String Length" x 2
                public uint FileNameLength;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string FileName;
            }

            public static void Delete(SafeFileHandle handle)
            {
                var fileDispositionInfo = new FileDispositionInfo
                {
                    DeleteFile = true
                };

                using (var structPtr = new NativeStruct<FileDispositionInfo>(fileDispositionInfo))
                {
                    //Mark the file for deletion via the file handle   
                    if (!SetFileInformationByHandle(handle,
                        FileInfoByHandleClass.FileDispositionInfo, structPtr, structPtr.Size))
                    {
                        throw new Win32Exception();
                    }
                }
            }

            public static void Rename(SafeFileHandle handle, string newName)
            {
                var fileRenameInfo = new FileRenameInfo
                {
                    FileName = newName,
                    FileNameLength = (uint) Encoding.Unicode.GetByteCount(newName)
                };

                using (var structPtr = new NativeStruct<FileRenameInfo>(fileRenameInfo))
                {
                    if (!SetFileInformationByHandle(handle,
                        FileInfoByHandleClass.FileRenameInfo, structPtr, structPtr.Size))
                    {
                        throw new Win32Exception();
                    }
                }
            }
        }

        /// <summary>
        /// Holds a marshaled copy of a struct on the native heap for one native call; it must be
        /// disposed afterwards.
        /// </summary>
        private class NativeStruct<T> : IDisposable where T : struct
        {
            readonly IntPtr _pointer;

            /// <summary>
            /// Marshals value to unmanaged structure on native heap.
            /// </summary>
            /// <param name="value">value to be marshaled</param>
            /// <exception cref="MarshalDirectiveException">If type <typeparamref name="T"/> is not marshallable value type</exception>
            /// <exception cref="OutOfMemoryException">Allocation on native heap failed</exception>
            public NativeStruct(T value)
            {
                // Marshaled size, including the fixed FileName buffer, passed to Windows as
                // dwBufferSize.
                Size = Marshal.SizeOf(value);
                _pointer = Marshal.AllocHGlobal(Size);
                try
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Marshal.StructureToPtr(value, _pointer, false);
                }
                catch
                {
                    // Frees the allocation when marshaling throws, so a failed constructor leaks
                    // nothing.
                    Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Gets size of native stucture in bytes.
            /// </summary>
            public int Size { get; }

            /// <summary>
            /// Frees memory allocated on native heap.
            /// </summary>
            public void Dispose()
            {
                Marshal.FreeHGlobal(_pointer);
            }

            /// <summary>
            /// Lets the struct be passed directly as the IntPtr argument. The pointer is valid only
            /// until Dispose.
            /// </summary>
            public static implicit operator IntPtr(NativeStruct<T> value)
            {
                return value._pointer;
            }
        }
    }
}
