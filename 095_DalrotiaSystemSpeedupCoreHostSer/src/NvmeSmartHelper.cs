// The S.M.A.R.T. values of NVMe drives, which SmartStatusService reads when a drive has no ATA attribute table;
// declared nowhere. The NVMe SMART / health log page (02h) through IOCTL_STORAGE_QUERY_PROPERTY (Windows 10).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Each call to GetNvmeSmartIndicators opens the volume, asks for the NVMe health log and turns
    /// selected bytes of it into SmartIndicator entries. Nothing is cached between calls.
    /// </summary>
    public class NvmeSmartHelper
    {
        private const uint IoctlStorageQueryProperty = 0x2D1400;
        /// <summary>
        /// HeaderSize covers the property id and query type words that come before the 40-byte
        /// protocol block. LogSize leaves room for the 512-byte log after that block, and
        /// ProtocolDataSize also serves as the log's offset from the start of the block.
        /// </summary>
        private const int HeaderSize = 8, ProtocolDataSize = 40, LogSize = 512;
        /// <summary>
        /// The device path is built from the drive name: "C:" and "C:\" both become \\.\C:, and
        /// null becomes the bare \\.\ prefix, which cannot be opened and so gives an empty list.
        /// </summary>
        private readonly string _volume;

        /// <param name="logicalDriveName">A drive on the disk, e.g. "C:".</param>
        public NvmeSmartHelper(string logicalDriveName) { _volume = @"\\.\" + (logicalDriveName ?? string.Empty).TrimEnd('\\'); }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

        /// <summary>The health log as indicators (spare against its threshold, wear, temperature, counters); none when the drive can't be asked.</summary>
        public List<SmartIndicator> GetNvmeSmartIndicators()
        {
            var result = new List<SmartIndicator>();
            try
            {
                // One buffer is both request and reply. The reply descriptor also has 8 bytes
                // before its 40-byte protocol block, so the log starts at offset 48 in both.
                var query = new byte[HeaderSize + ProtocolDataSize + LogSize];
                BitConverter.GetBytes(50).CopyTo(query, 0);                 // StorageDeviceProtocolSpecificProperty
                BitConverter.GetBytes(3).CopyTo(query, HeaderSize);         // ProtocolTypeNvme
                BitConverter.GetBytes(2).CopyTo(query, HeaderSize + 4);     // NVMeDataTypeLogPage
                BitConverter.GetBytes(2).CopyTo(query, HeaderSize + 8);     // SMART / health information log
                // The data offset counts from the start of the protocol block, not from the start
                // of the buffer, so 40 points just past the block.
                BitConverter.GetBytes(ProtocolDataSize).CopyTo(query, HeaderSize + 16);
                BitConverter.GetBytes(LogSize).CopyTo(query, HeaderSize + 20);
                using (var device = CreateFile(_volume, 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero))
                {
                    // A volume that fails to open, or a query that fails, returns the empty list
                    // without writing a log entry; only exceptions are logged.
                    if (device.IsInvalid || !DeviceIoControl(device, IoctlStorageQueryProperty, query, query.Length, query, query.Length, out _, IntPtr.Zero))
                        return result;
                }
                var log = HeaderSize + ProtocolDataSize;
                // Bytes 3, 4 and 5 of the health log hold available spare, the spare threshold and
                // percentage used, each as a percentage.
                byte spare = query[log + 3], spareThreshold = query[log + 4], used = query[log + 5];
                // Spare at or below its threshold is Bad. For example, spare 10 with threshold 10
                // is Bad, and spare 11 is Good.
                result.Add(Indicator("AvailableSpare", spare, spareThreshold, spare, spare <= spareThreshold ? SmartStatus.Bad : SmartStatus.Good));
                // Current holds the life left: used 7 gives 93. Percentage used may go past 100;
                // for example, 120 gives -20, which is clamped to 0 and judged Bad.
                result.Add(Indicator("PercentageUsed", (byte)Math.Max(0, 100 - used), 0, used, used >= 100 ? SmartStatus.Bad : SmartStatus.Good));
                // Any set bit in the critical warning byte makes the entry Bad. Both current and
                // raw carry the byte itself.
                result.Add(Indicator("CriticalWarning", query[log], 0, query[log], query[log] != 0 ? SmartStatus.Bad : SmartStatus.Good));
                // The composite temperature is a 16-bit kelvin value in bytes 1 and 2, so 313
                // becomes 40 °C. It is reported but never judged.
                result.Add(Indicator("Temperature", 0, 0, BitConverter.ToUInt16(query, log + 1) - 273, SmartStatus.Good));
                // The log's counters are 16 bytes wide. Only their lower 8 bytes are read, as
                // signed longs.
                result.Add(Indicator("PowerCycleCount", 0, 0, BitConverter.ToInt64(query, log + 112), SmartStatus.Good));
                result.Add(Indicator("PowerOnHours", 0, 0, BitConverter.ToInt64(query, log + 128), SmartStatus.Good));
                result.Add(Indicator("UnsafeShutdowns", 0, 0, BitConverter.ToInt64(query, log + 144), SmartStatus.Good));
                var mediaErrors = BitConverter.ToInt64(query, log + 160);
                // A single media error is enough to mark the drive Bad.
                result.Add(Indicator("MediaErrors", 0, 0, mediaErrors, mediaErrors > 0 ? SmartStatus.Bad : SmartStatus.Good));
            }
            catch (Exception ex)
            {
                // Entries added before the exception stay in the returned list.
                Log.Warning(LogModule.General, "NVMe S.M.A.R.T. of " + _volume + " not readable: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Worst repeats Current because the health log has no separate worst value. IsNvme is set
        /// on every entry built here.
        /// </summary>
        private static SmartIndicator Indicator(string name, byte current, byte threshold, long raw, SmartStatus status) =>
            new SmartIndicator { Name = name, Current = current, Worst = current, Threshold = threshold, VendorData = raw, SmartStatus = status, IsNvme = true };
    }
}
