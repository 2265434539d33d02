/*
 * Builds a file item in one of two ways. One constructor copies a scan-result row, converting its
 * dates to Unix timestamps. The other reads a live path on disk. The path constructor fills the
 * rule fields with empty values and reads times, attributes and size through FileInfo. A path that
 * does not exist gets minimum-date timestamps and a size of zero. Size comes from GetFilesize. It
 * gives 0 for directories, asks Win32 GetCompressedFileSize for files with the Compressed
 * attribute, and otherwise uses the file length.
 */
using System;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.IO;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScanResultFileItem
    {
        protected long PropAccessedTime = 0;
        protected int PropAttributes = 0;
        protected long PropCreatedTime = 0;
        protected string PropFileName;
        protected int PropFlags = 0;
        protected long PropModifiedTime = 0;
        protected string PropRuleCategory;
        protected string PropRuleSubCategory;
        protected long PropSize = 0;
        protected int PropChecked = 1;
        protected int PropReason = 0;
        protected string PropWarning;
        protected string PropTags;
        protected string PropCaption;
        #region win32

        /// <summary>
        /// The Win32 call returns the low 32 bits of the size and writes the high 32 bits to
        /// lpFileSizeHigh. SetLastError lets a caller read the failure code.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetCompressedFileSize", SetLastError = true)]
        private static extern uint GetCompressedFileSizeAPI(
                                   [In, MarshalAs(UnmanagedType.LPTStr)] string lpFileName,
                                   [Out, MarshalAs(UnmanagedType.U4)] out uint lpFileSizeHigh);

        #endregion

        public ScanResultFileItem(DatabaseBackendExecuteResultItem data)
        {
            this.PropAccessedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["AccessedTime"]));
            this.PropAttributes = TableHelper.ToInt(data["Attributes"]);
            this.PropCreatedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["CreatedTime"]));
            this.PropFileName = data["FileName"]; ;
            this.PropFlags = TableHelper.ToInt(data["Flags"]);
            this.PropModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["ModifiedTime"]));
            this.PropRuleCategory = data["RuleCategory"]; ;
            this.PropRuleSubCategory = data["RuleSubcategory"]; ;
            this.PropSize = TableHelper.ToLong(data["FileSize"]);
            this.PropChecked = TableHelper.ToInt(data["Checked"]);
            this.PropReason = TableHelper.ToInt(data["Reason"]);
            this.PropWarning = data["Warning"];
            // As in the privacy item, SafeRule becomes the tag "safe" or an empty string.
            this.PropTags = TableHelper.ToBool(data["SafeRule"])
                ? "safe"
                : string.Empty;
        }

        /// <summary>
        /// fallbackIsDir matters only when the path is missing. It then marks the item as a
        /// directory so that the caller's file or directory choice is kept.
        /// </summary>
        public ScanResultFileItem(string location, bool fallbackIsDir = false)
        {
            PropFileName = location;
            PropFlags = 0;
            PropRuleCategory = "";
            PropRuleSubCategory = "";
            PropChecked = 1;
            PropReason = 0;
            PropWarning = "";
            PropTags = "";
            PropCaption = string.Empty;

            // FileInfo is also used for directories, since its times and attributes work for them.
            // GetFilesize returns before Length, which is only valid for files.
            if (File.Exists(location) || Directory.Exists(location))
            {
                FileInfo info = new FileInfo(location);
                PropAccessedTime = TimestampHelper.DateTimeToUnixTimestamp(info.LastAccessTime);
                PropAttributes = (int)info.Attributes;
                PropCreatedTime = TimestampHelper.DateTimeToUnixTimestamp(info.CreationTime);
                PropModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(info.LastWriteTime);
                PropSize = GetFilesize(info);
            }
            else
            {
                // A missing path gets the Unix timestamp of DateTime.MinValue for all three times
                // and a size of zero.
                PropAccessedTime = TimestampHelper.DateTimeToUnixTimestamp(DateTime.MinValue);
                PropAttributes = fallbackIsDir 
                    ? (int)FileAttributes.Directory
                    : 0;
                PropCreatedTime = TimestampHelper.DateTimeToUnixTimestamp(DateTime.MinValue);
                PropModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(DateTime.MinValue);
                PropSize = 0;
            }
        }
        #region utils
        /// <summary>
        /// GetFilesize
        /// </summary>
        /// <param name="info">info</param>
        /// <returns></returns>
        private long GetFilesize(FileInfo info)
        {
            // Directories always report size 0, before any size call is attempted.
            if ((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                return 0;
            }

            try
            {
                // Compressed files report their size on disk through the Win32 call instead of
                // their logical length.
                if ((info.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                {
                    return GetCompressedFilesize(Path.Combine(info.DirectoryName, info.Name));
                }
                return info.Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// GetCompressedFilesize
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns></returns>
        private long GetCompressedFilesize(string filename)
        {
            uint hword;
            uint lword = GetCompressedFileSizeAPI(filename, out hword);
            // The high word is shifted into the upper 32 bits. Example: hword 1 and lword 16 give
            // 4294967312.
            return ((long)hword << 32) + lword;
        }

        #endregion
    }
}
