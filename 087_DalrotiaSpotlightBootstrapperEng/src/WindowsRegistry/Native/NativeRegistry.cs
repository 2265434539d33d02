/*
 * Wraps registry access in Win32-style calls that open, enumerate, read, write, create, delete and
 * re-secure keys under a hive and view, and report outcomes as Win32Error codes or null handles
 * instead of throwing. Each hive-based method starts at OpenBaseKey, which opens the hive root
 * with an access mask built from the view and the requested permissions. It then descends with
 * OpenSubKey using that same mask. The nested NativeMethods class carries out these calls on
 * Microsoft.Win32.RegistryKey and maps its exceptions to codes, while key security still goes
 * through advapi32. Intermediate parent handles are disposed inside using blocks; handles returned
 * to callers are theirs to dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.Common.Guards;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.Native
{
    public abstract class NativeRegistry
    {
        /// <summary>
        /// SDDL string with a DACL of two non-propagating allow entries granting full key access
        /// (KA), one to the local system account (SY) and one to the built-in administrators (BA);
        /// ProtectKey and CreateProtectedKey both convert it.
        /// </summary>
        private const string StringSecurityDescriptor = "D:(A;NP;KA;;;SY)(A;NP;KA;;;BA)\0";
        /// <summary>
        /// Revision argument passed to the SDDL conversion call.
        /// </summary>
        private const uint SddlRevision1 = 1;

        /// <summary>
        /// Opens the hive root for the view, then the sub-key with the permission mask, and returns
        /// null if either open fails; the root handle is disposed before returning, so only the
        /// sub-key handle escapes.
        /// </summary>
        public SafeRegistryHandle OpenSubKey(
            RegistryHive hive,
            RegistryView view,
            string subKey,
            AccessPermissions permissions)
        {
            using (var parent = OpenBaseKey(hive, view))
            {
                return parent == null ? null : OpenSubKey(parent, subKey, permissions);
            }
        }

        /// <summary>
        /// Opens the key read-only and enumerates it; a key that fails to open yields an empty
        /// sequence through the null check in the overload below.
        /// </summary>
        public IEnumerable<string> GetSubKeys(RegistryHive hive, RegistryView view, string subKey)
        {
            return GetSubKeys(OpenSubKey(hive, view, subKey, AccessPermissions.Read));
        }

        /// <summary>
        /// Iterator method: nothing runs until the caller enumerates. Indexes climb from 0 until
        /// RegEnumKeyEx returns anything other than ERROR_SUCCESS, so running past the end
        /// (ERROR_NO_MORE_ITEMS, 259) and a real failure both just end the sequence.
        /// </summary>
        public IEnumerable<string> GetSubKeys(SafeRegistryHandle parent)
        {
            if (parent == null)
            {
                yield break;
            }

            var sb = new StringBuilder(1024);
            uint sbCapacity;

            for (int index = 0; ; index++)
            {
                // Reset each pass because the call overwrites sbCapacity with the length of the
                // name it wrote.
                sbCapacity = (uint)sb.Capacity;
                long lastWriteTicks;
                var result = NativeMethods.RegEnumKeyEx(parent, index, sb, ref sbCapacity, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTicks);

                if (result != Win32Error.ERROR_SUCCESS)
                {
                    break;
                }

                yield return sb.ToString();
            }
        }

        /// <summary>
        /// Translates the permission enum to a RegSAM mask without any view bits, so the child
        /// keeps whatever view its parent was opened with.
        /// </summary>
        protected SafeRegistryHandle OpenSubKey(SafeRegistryHandle parent, string subKey, AccessPermissions permissions)
        {
            return OpenSubKey(parent, subKey, ConvertToRegSAM(permissions));
        }

        /// <summary>
        /// Size-only query: with a zero data pointer the shim returns ERROR_SUCCESS for an existing
        /// value and ERROR_FILE_NOT_FOUND (2) when GetValue yields null, so only existence is
        /// reported and no buffer is filled.
        /// </summary>
        protected bool Exists(SafeRegistryHandle key, string valueName)
        {
            const RegistryValueKind ValueKind = RegistryValueKind.Unknown;

            Guard.NotNull(key, "key");
            int bufferSize = 0;
            var registryValueKind = ValueKind;

            var result = NativeMethods.RegQueryValueEx(key, valueName, IntPtr.Zero, ref registryValueKind, IntPtr.Zero, ref bufferSize);

            return result == Win32Error.ERROR_SUCCESS;
        }
        
        /// <summary>
        /// Two-step read: the first query returns the byte size, memory of that size is allocated,
        /// and the second query fills it. Any failed query returns defaultValue; kinds other than
        /// the four handled below throw ArgumentException.
        /// </summary>
        protected object GetValue(SafeRegistryHandle key, string valueName, object defaultValue)
        {
            const RegistryValueKind valueKind = RegistryValueKind.Unknown;

            Guard.NotNull(key, "key");
            int bufferSize = 0;
            var registryValueKind = valueKind;

            var result = NativeMethods.RegQueryValueEx(key, valueName, IntPtr.Zero, ref registryValueKind, IntPtr.Zero, ref bufferSize);

            if (result != Win32Error.ERROR_SUCCESS)
            {
                return defaultValue;
            }

            // Sized from the first query, so the second query finds size equal to the data length
            // and does not return ERROR_MORE_DATA.
            IntPtr ptr = Marshal.AllocHGlobal(bufferSize);

            try
            {
                result = NativeMethods.RegQueryValueEx(key, valueName, IntPtr.Zero, ref registryValueKind, ptr, ref bufferSize);

                if (result != Win32Error.ERROR_SUCCESS)
                {
                    return defaultValue;
                }

                switch (registryValueKind)
                {
                    case RegistryValueKind.MultiString:
                        // Example: values "a" and "b" arrive as UTF-16 "a\0b\0\0", 10 bytes, split
                        // into a and b, and come back as the single string "a b".
                        var multiStrings = ReadMultiString(ptr, bufferSize);
                        return string.Join(" ", multiStrings);
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        // The string is read up to its first null terminator, which the shim
                        // always appends; ExpandString stays unexpanded because the shim queries
                        // with DoNotExpandEnvironmentNames.
                        return Marshal.PtrToStringUni(ptr);
                    case RegistryValueKind.DWord:
                        // The shim encodes an int with BitConverter as 4 bytes, so reading 32 bits
                        // recovers it.
                        return Marshal.ReadInt32(ptr);
                }

                throw new ArgumentException(string.Format("{0} is not supported", registryValueKind), "valueKind");
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Appends a terminator before encoding because the shim reads the string back with
        /// PtrToStringUni, which stops at the first null; "ab" becomes 6 bytes. Errors the shim
        /// sees come back as its mapped code, while exceptions thrown here become ERROR_CANTWRITE.
        /// </summary>
        protected Win32Error SetStringValue(SafeRegistryHandle key, string valueName, string value)
        {
            // Starts at zero so the finally block has a defined value to free even if encoding or
            // allocation throws.
            IntPtr valueArray = IntPtr.Zero;

            try
            {
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(value + "\0");
                int unicodeBytesLength = unicodeBytes.Length;

                valueArray = Marshal.AllocHGlobal(unicodeBytesLength);
                Marshal.Copy(unicodeBytes, 0, valueArray, unicodeBytesLength);

                return NativeMethods.RegSetValueEx(key, valueName, 0, RegistryValueKind.String, valueArray, unicodeBytesLength);

            }
            catch
            {
                return Win32Error.ERROR_CANTWRITE;
            }
            finally
            {
                Marshal.FreeHGlobal(valueArray);
            }
        }

        /// <summary>
        /// Writes the int into a 4-byte native buffer; the shim reads it back with ReadInt32
        /// because the kind is DWord.
        /// </summary>
        protected Win32Error SetInt32Value(SafeRegistryHandle key, string valueName, int value)
        {
            IntPtr valueArray = IntPtr.Zero;

            try
            {
                int size = Marshal.SizeOf(typeof(int));

                valueArray = Marshal.AllocHGlobal(size);
                Marshal.WriteInt32(valueArray, value);

                return NativeMethods.RegSetValueEx(key, valueName, 0, RegistryValueKind.DWord, valueArray, size);

            }
            catch
            {
                return Win32Error.ERROR_CANTWRITE;
            }
            finally
            {
                Marshal.FreeHGlobal(valueArray);
            }
        }

        /// <summary>
        /// Opens the hive and then subKey with the view's read bits plus the delete mask.
        /// KEY_DELETE is 11, which includes the KEY_SET_VALUE bit 2, so the shim opens the sub-key
        /// writable. subKeyToDelete and everything beneath it are removed. A hive failure gives
        /// ERROR_CANTOPEN (1011); a missing subKey or an empty name gives ERROR_INVALID_PARAMETER
        /// (87).
        /// </summary>
        protected Win32Error DeleteKey(RegistryHive hive, RegistryView view, string subKey, string subKeyToDelete)
        {
            NativeMethods.RegSAM options = ConvertToRegSAM(view) | ConvertToRegSAM(AccessPermissions.Delete);
            using (SafeRegistryHandle parent = OpenBaseKey(hive, options))
            {
                if (parent == null)
                {
                    return Win32Error.ERROR_CANTOPEN;
                }

                using (var subKeyParent = OpenSubKey(parent, subKey, options))
                {
                    return subKeyParent == null || string.IsNullOrEmpty(subKeyToDelete) ? Win32Error.ERROR_INVALID_PARAMETER : NativeMethods.RegDeleteTree(subKeyParent, subKeyToDelete);
                }
            }
        }

        /// <summary>
        /// Same open sequence as DeleteKey, but removes one named value; a missing value surfaces
        /// as ERROR_FILE_NOT_FOUND through the shim's ArgumentException mapping.
        /// </summary>
        protected Win32Error DeleteValue(RegistryHive hive, RegistryView view, string subKey, string valueNameToDelete)
        {
            NativeMethods.RegSAM options = ConvertToRegSAM(view) | ConvertToRegSAM(AccessPermissions.Delete);
            using (SafeRegistryHandle parent = OpenBaseKey(hive, options))
            {
                if (parent == null)
                {
                    return Win32Error.ERROR_CANTOPEN;
                }

                using (var subKeyParent = OpenSubKey(parent, subKey, options))
                {
                    return subKeyParent == null || string.IsNullOrEmpty(valueNameToDelete) ? Win32Error.ERROR_INVALID_PARAMETER : NativeMethods.RegDeleteValue(subKeyParent, valueNameToDelete);
                }
            }
        }

        /// <summary>
        /// Replaces the DACL of an existing key with the one in StringSecurityDescriptor. The key
        /// is opened with full access (983103), and every open failure, at the hive or at subKey,
        /// is reported as ERROR_INVALID_PARAMETER.
        /// </summary>
        protected Win32Error ProtectKey(RegistryHive hive, RegistryView view, string subKey)
        {
            IntPtr sD;
            UIntPtr sDSize;
            var isConvertionSuccess = NativeMethods.ConvertStringSecurityDescriptorToSecurityDescriptor(StringSecurityDescriptor, SddlRevision1, out sD, out sDSize);

            if (!isConvertionSuccess)
            {
                return Win32Error.ERROR_INVALID_PARAMETER;
            }

            NativeMethods.RegSAM options = ConvertToRegSAM(view) | ConvertToRegSAM(AccessPermissions.All);
            using (var parent = OpenBaseKey(hive, options))
            {
                if (parent == null)
                {
                    return Win32Error.ERROR_INVALID_PARAMETER;
                }

                using (var subKeyParent = OpenSubKey(parent, subKey, options))
                {
                    // Only the DACL part of the descriptor is applied; owner, group and SACL are
                    // left as they are.
                    return subKeyParent == null ? Win32Error.ERROR_INVALID_PARAMETER : NativeMethods.RegSetKeySecurity(subKeyParent, NativeMethods.SecurityInformation.DACL_SECURITY_INFORMATION, sD);
                }
            }
        }

        /// <summary>
        /// Creates subKey under the hive root, or opens it if it already exists, and returns null
        /// on any failure.
        /// </summary>
        protected SafeRegistryHandle CreateKey(RegistryHive hive, RegistryView view, AccessPermissions permissions, string subKey)
        {
            NativeMethods.RegSAM options = ConvertToRegSAM(view) | ConvertToRegSAM(permissions);
            using (var parent = OpenBaseKey(hive, options))
            {
                return parent == null ? null : CreateKey(parent, subKey, options, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Builds a SECURITY_ATTRIBUTES block that points at the converted descriptor and passes it
        /// to the key creation. Returns null when the SDDL conversion fails or the hive does not
        /// open.
        /// </summary>
        protected SafeRegistryHandle CreateProtectedKey(RegistryHive hive, RegistryView view, AccessPermissions permissions, string subKey)
        {
            IntPtr sD;
            UIntPtr sDSize;
            var isConvertionSuccess = NativeMethods.ConvertStringSecurityDescriptorToSecurityDescriptor(StringSecurityDescriptor, SddlRevision1, out sD, out sDSize);

            if (!isConvertionSuccess)
            {
                return null;
            }

            var securityAttributes = new NativeMethods.SecurityAttributes()
            {
                nLength = Marshal.SizeOf(typeof(NativeMethods.SecurityAttributes)),
                lpSecurityDescriptor = sD,
                bInheritHandle = 0,
            };

            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The struct is copied to unmanaged memory because the create call takes it as a
                // raw pointer; that memory is freed in the finally block after the call has
                // returned.
                ptr = Marshal.AllocHGlobal(securityAttributes.nLength);
                Marshal.StructureToPtr(securityAttributes, ptr, true);

                NativeMethods.RegSAM options = ConvertToRegSAM(view) | ConvertToRegSAM(permissions);
                using (var parent = OpenBaseKey(hive, options))
                {
                    return parent == null ? null : CreateKey(parent, subKey, options, ptr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Returns the new or existing key handle, or null on a null parent or any non-success
        /// code; the disposition output is not consulted.
        /// </summary>
        private SafeRegistryHandle CreateKey(SafeRegistryHandle parent, string subKey, NativeMethods.RegSAM options, IntPtr lpSecurityAttributes)
        {
            if (parent == null)
            {
                return null;
            }

            SafeRegistryHandle newKey;
            NativeMethods.RegResult registryResult;

            var result = NativeMethods.RegCreateKeyEx(parent, subKey, 0, null, NativeMethods.RegOptions.NON_VOLATILE, options, lpSecurityAttributes, out newKey, out registryResult);

            if (result != Win32Error.ERROR_SUCCESS)
            {
                return null;
            }

            return newKey;
        }

        private static SafeRegistryHandle OpenBaseKey(RegistryHive hive, RegistryView view)
        {
            return OpenBaseKey(hive, ConvertToRegSAM(view));
        }

        private static SafeRegistryHandle OpenBaseKey(RegistryHive hive, NativeMethods.RegSAM options)
        {
            // The shim treats a handle whose Key is null as a hive root and opens it with
            // RegistryKey.OpenBaseKey, picking the view from the WOW bits in options.
            return OpenSubKey(new SafeRegistryHandle(hive), null, options);
        }

        /// <summary>
        /// Any code other than ERROR_SUCCESS collapses to null, so callers cannot tell access
        /// denied from not found.
        /// </summary>
        private static SafeRegistryHandle OpenSubKey(SafeRegistryHandle parent, string subKey, NativeMethods.RegSAM options)
        {
            SafeRegistryHandle key;
            var registryResult = NativeMethods.RegOpenKeyEx(parent, subKey, 0, options, out key);

            if (registryResult != Win32Error.ERROR_SUCCESS)
            {
                return null;
            }

            return key;
        }

        /// <summary>
        /// Both explicit views build KEY_READ (1+8+16+131072 = 131097) plus a WOW bit: 131609 for
        /// 32-bit and 131353 for 64-bit. Any other view gives plain KEY_READ, which the shim opens
        /// as RegistryView.Default.
        /// </summary>
        private static NativeMethods.RegSAM ConvertToRegSAM(RegistryView view)
        {
            switch (view)
            {
                case RegistryView.Registry32:
                    return NativeMethods.RegSAM.KEY_QUERY_VALUE |
                           NativeMethods.RegSAM.KEY_ENUMERATE_SUB_KEYS |
                           NativeMethods.RegSAM.KEY_NOTIFY |
                           NativeMethods.RegSAM.STANDARD_RIGHTS_READ |
                           NativeMethods.RegSAM.KEY_WOW6432KEY;
                case RegistryView.Registry64:
                    return NativeMethods.RegSAM.KEY_QUERY_VALUE |
                           NativeMethods.RegSAM.KEY_ENUMERATE_SUB_KEYS |
                           NativeMethods.RegSAM.KEY_NOTIFY |
                           NativeMethods.RegSAM.STANDARD_RIGHTS_READ |
                           NativeMethods.RegSAM.KEY_WOW6464KEY;
                default:
                    return NativeMethods.RegSAM.KEY_READ;
            }
        }

        /// <summary>
        /// ReadWrite gives 131103 and All gives 983103, and both include KEY_SET_VALUE, which makes
        /// the shim open keys writable. Read and any unlisted value fall to KEY_READ, a read-only
        /// open.
        /// </summary>
        private static NativeMethods.RegSAM ConvertToRegSAM(AccessPermissions permissions)
        {
            switch (permissions)
            {
                case AccessPermissions.ReadWrite:
                    return NativeMethods.RegSAM.KEY_QUERY_VALUE |
                           NativeMethods.RegSAM.KEY_ENUMERATE_SUB_KEYS |
                           NativeMethods.RegSAM.KEY_NOTIFY |
                           NativeMethods.RegSAM.STANDARD_RIGHTS_READ |
                           NativeMethods.RegSAM.KEY_SET_VALUE |
                           NativeMethods.RegSAM.KEY_CREATE_SUB_KEY;
                case AccessPermissions.Delete:
                    return NativeMethods.RegSAM.KEY_DELETE;
                 case AccessPermissions.All:
                    return NativeMethods.RegSAM.KEY_ALL_ACCESS;
                default:
                    return NativeMethods.RegSAM.KEY_READ;
            }
        }

        /// <summary>
        /// Copies size/2 UTF-16 chars (an odd trailing byte is dropped), splits on '\0' and keeps
        /// entries up to the first empty one, so the double-null end and any empty string inside
        /// the list stop the result. Any exception returns an empty array.
        /// </summary>
        private static string[] ReadMultiString(IntPtr start, int size)
        {
            try
            {
                var array = new char[size / 2];
                Marshal.Copy(start, array, 0, array.Length);

                var str = new string(array);
                return str.Split(new char[1]).TakeWhile(s => s.Length > 0).ToArray();
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Holds the registry entry points with Win32-shaped signatures, their error mapping, and
        /// the flag and struct types those signatures use.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Used only by the two DllImport declarations for key security.
            /// </summary>
            private const string Advapi32Dll = "advapi32.dll";

            // The key calls go to Microsoft.Win32.RegistryKey (Mono's registry where advapi32 is missing), one for one,
            // with the Win32 result each advapi32 call gives; the key security calls below have no such API and stay native.
            internal static Win32Error RegEnumKeyEx(SafeRegistryHandle hkey, int index, StringBuilder lpName, ref uint lpcbName, IntPtr reserved, IntPtr lpClass, IntPtr lpcbClass, out long lpftLastWriteTime)
            {
                // Last-write time is always reported as 0.
                lpftLastWriteTime = 0;
                try
                {
                    // Reads the full name list again on every call, so each index costs one
                    // enumeration of all sub-keys; an index past the end returns
                    // ERROR_NO_MORE_ITEMS (259).
                    var names = hkey.Key.GetSubKeyNames();
                    if (index >= names.Length) return ERROR_NO_MORE_ITEMS;
                    lpName.Clear().Append(names[index]);
                    lpcbName = (uint)names[index].Length;
                    return Win32Error.ERROR_SUCCESS;
                }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegOpenKeyEx(SafeRegistryHandle hKey, string lpSubKey, uint ulOptions, RegSAM samDesired, out SafeRegistryHandle phkResult)
            {
                phkResult = null;
                try
                {
                    // KEY_WOW6432KEY is checked first, so a mask carrying both WOW bits resolves
                    // to the 32-bit view. The view only takes effect when opening a hive root.
                    var view = (samDesired & RegSAM.KEY_WOW6432KEY) != 0 ? Microsoft.Win32.RegistryView.Registry32
                        : (samDesired & RegSAM.KEY_WOW6464KEY) != 0 ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Default;
                    // A sub-key is opened writable only when the mask holds KEY_SET_VALUE or
                    // KEY_CREATE_SUB_KEY; a null name becomes the empty string.
                    var key = hKey.Key == null ? RegistryKey.OpenBaseKey(hKey.Hive, view)
                        : hKey.Key.OpenSubKey(lpSubKey ?? string.Empty, (samDesired & (RegSAM.KEY_SET_VALUE | RegSAM.KEY_CREATE_SUB_KEY)) != 0);
                    if (key == null) return ERROR_FILE_NOT_FOUND;
                    phkResult = new SafeRegistryHandle(key);
                    return Win32Error.ERROR_SUCCESS;
                }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegCreateKeyEx(SafeRegistryHandle hKey, string lpSubKey, int reserved, string lpClass, RegOptions options, RegSAM samDesired, IntPtr lpSecurityAttributes, out SafeRegistryHandle phkResult, out RegResult lpdwDisposition)
            {
                phkResult = null;
                lpdwDisposition = RegResult.OPENED_EXISTING_KEY;
                try
                {
                    // CreateSubKey returns the existing key when there is one; options, class and
                    // security attributes are not read, and the disposition stays
                    // OPENED_EXISTING_KEY.
                    phkResult = new SafeRegistryHandle(hKey.Key.CreateSubKey(lpSubKey));
                    return Win32Error.ERROR_SUCCESS;
                }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegDeleteTree(SafeRegistryHandle hKey, string lpSubKey)
            {
                // DeleteSubKeyTree throws ArgumentException for a missing key, which maps to
                // ERROR_FILE_NOT_FOUND.
                try { hKey.Key.DeleteSubKeyTree(lpSubKey); return Win32Error.ERROR_SUCCESS; }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegDeleteValue(SafeRegistryHandle hKey, string lpValueName)
            {
                try { hKey.Key.DeleteValue(lpValueName); return Win32Error.ERROR_SUCCESS; }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegQueryValueEx(SafeRegistryHandle hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData)
            {
                try
                {
                    // A missing value comes back as null and is reported as ERROR_FILE_NOT_FOUND.
                    var value = hKey.Key.GetValue(lpValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (value == null) return ERROR_FILE_NOT_FOUND;
                    lpType = hKey.Key.GetValueKind(lpValueName);
                    // int gives 4 bytes, long gives 8, string[] gives null-joined UTF-16 ending in
                    // two nulls, byte[] passes through, and anything else is its string form plus
                    // one UTF-16 null.
                    var data = value is int number ? BitConverter.GetBytes(number) : value is long wide ? BitConverter.GetBytes(wide)
                        : value is string[] strings ? Encoding.Unicode.GetBytes(string.Join("\0", strings) + "\0\0")
                        : value as byte[] ?? Encoding.Unicode.GetBytes(value + "\0");
                    // The caller's buffer size is kept before lpcbData is overwritten with the
                    // needed size, so a size query and a too-small buffer (ERROR_MORE_DATA, 234)
                    // both tell the caller how many bytes to allocate.
                    var size = lpcbData;
                    lpcbData = data.Length;
                    if (lpData == IntPtr.Zero) return Win32Error.ERROR_SUCCESS;
                    if (size < data.Length) return ERROR_MORE_DATA;
                    Marshal.Copy(data, 0, lpData, data.Length);
                    return Win32Error.ERROR_SUCCESS;
                }
                catch (Exception e) { return ToWin32Error(e); }
            }

            internal static Win32Error RegSetValueEx(SafeRegistryHandle hKey, string lpValueName, uint lpReserved, RegistryValueKind lpType, IntPtr lpData, int cbData)
            {
                try
                {
                    // The data is reinterpreted from the kind alone: DWord reads 32 bits, every
                    // other kind reads a null-terminated UTF-16 string; cbData is not used.
                    hKey.Key.SetValue(lpValueName, lpType == RegistryValueKind.DWord ? (object)Marshal.ReadInt32(lpData) : Marshal.PtrToStringUni(lpData), lpType);
                    return Win32Error.ERROR_SUCCESS;
                }
                catch (Exception e) { return ToWin32Error(e); }
            }

            /// <summary>
            /// Codes outside the Win32Error enum, cast into it; callers compare results only
            /// against ERROR_SUCCESS, so these values just need to differ from 0.
            /// </summary>
            private const Win32Error ERROR_FILE_NOT_FOUND = (Win32Error)2, ERROR_ACCESS_DENIED = (Win32Error)5, ERROR_MORE_DATA = (Win32Error)234, ERROR_NO_MORE_ITEMS = (Win32Error)259;

            /// <summary>
            /// Access failures map to 5, ArgumentException and its subclasses, including
            /// ArgumentNullException, map to 2, and everything else, such as a null Key
            /// dereference, maps to ERROR_CANTREAD (1012).
            /// </summary>
            private static Win32Error ToWin32Error(Exception e) =>
                e is UnauthorizedAccessException || e is System.Security.SecurityException ? ERROR_ACCESS_DENIED : e is ArgumentException ? ERROR_FILE_NOT_FOUND : Win32Error.ERROR_CANTREAD;

            [DllImport(Advapi32Dll, EntryPoint = "RegSetKeySecurity", CharSet = CharSet.Unicode)]
            internal static extern Win32Error RegSetKeySecurity(SafeRegistryHandle hKey, SecurityInformation SecurityInformation, IntPtr pSecurityDescriptor);

            [DllImport(Advapi32Dll, EntryPoint = "ConvertStringSecurityDescriptorToSecurityDescriptor", CharSet = CharSet.Unicode)]
            internal static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
                string StringSecurityDescriptor, uint StringSDRevision, out IntPtr SecurityDescriptor, out UIntPtr SecurityDescriptorSize);

            [Flags]
            internal enum RegOptions
            {
                NON_VOLATILE = 0,
                VOLATILE = 1,
                CREATE_LINK = 2,
                BACKUP_RESTORE = 4,
            }

            internal enum RegResult
            {
                CREATED_NEW_KEY = 1,
                OPENED_EXISTING_KEY = 2
            }

            [Flags]
            internal enum RegSAM
            {
                KEY_QUERY_VALUE = 1,
                KEY_ENUMERATE_SUB_KEYS = 8,
                KEY_NOTIFY = 16,
                KEY_CREATE_LINK = 32,
                STANDARD_RIGHTS_DELETE = 65536,
                STANDARD_RIGHTS_READ = 131072,
                STANDARD_RIGHTS_WRITE = 131072,
                STANDARD_RIGHTS_WRITE_DAC = 262144,
                STANDARD_RIGHTS_WRITE_OWNER = 524288,
                STANDARD_RIGHTS_REQUIRED = 983040,
                KEY_WOW6464KEY = 256,
                KEY_WOW6432KEY = 512,
                KEY_SET_VALUE = 2,
                KEY_CREATE_SUB_KEY = 4,
                KEY_READ = 131097,
                KEY_WRITE = 131078,
                KEY_DELETE = 11,
                KEY_ALL_ACCESS = 983103,
            }

            /// <summary>
            /// Field order matches the Win32 SECURITY_ATTRIBUTES layout; C# structs are sequential
            /// by default, so StructureToPtr writes them in this order.
            /// </summary>
            internal struct SecurityAttributes
            {
                public int nLength;
                public IntPtr lpSecurityDescriptor;
                public int bInheritHandle;
            }

            internal enum SecurityInformation : uint
            {
                OWNER_SECURITY_INFORMATION = 1,
                GROUP_SECURITY_INFORMATION = 2,
                DACL_SECURITY_INFORMATION = 4,
                SACL_SECURITY_INFORMATION = 8,
                UNPROTECTED_SACL_SECURITY_INFORMATION = 268435456,
                UNPROTECTED_DACL_SECURITY_INFORMATION = 536870912,
                PROTECTED_SACL_SECURITY_INFORMATION = 1073741824,
                PROTECTED_DACL_SECURITY_INFORMATION = 2147483648,
            }
        }

        /// <summary>
        /// Codes the class returns itself; the shim adds more by casting integers into this type.
        /// </summary>
        protected enum Win32Error
        {
            ERROR_SUCCESS = 0,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_CANTREAD = 1012,
            ERROR_CANTWRITE = 1013,
            ERROR_CANTOPEN = 1011,
        }
    }
}
