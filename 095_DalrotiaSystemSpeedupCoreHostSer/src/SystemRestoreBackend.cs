// The host's restore-point backend (131 ISystemRestoreBackend, which SystemRestoreService resolves), declared nowhere.
// Windows' own System Restore is the host: srclient.dll starts, finishes and removes a point, WMI's SystemRestore class
// (root\default) lists the points and restores one. Where that API is absent, it answers as Windows does with System
// Restore turned off: creation gives ERROR_SERVICE_DISABLED, the list is empty, Restore and Remove fail.
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// StartCreate begins a system change under the given name; FinishCreate ends it under the sequence number Windows gave.
    /// Both return STATEMGRSTATUS.nStatus (0 when the point was made).
    /// </summary>
    public class SystemRestoreBackend : ISystemRestoreBackend
    {
        private const int BeginSystemChange = 100, EndSystemChange = 101, ErrorServiceDisabled = 1058;
        private long _sequenceNumber;

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        private struct RestorePointInfo
        {
            public int EventType;
            public int RestorePointType;
            public long SequenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Description;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct StateManagerStatus
        {
            public int Status;
            public long SequenceNumber;
        }

        [DllImport("srclient.dll", CharSet = CharSet.Unicode)]
        private static extern bool SRSetRestorePointW(ref RestorePointInfo info, out StateManagerStatus status);

        [DllImport("srclient.dll")]
        private static extern int SRRemoveRestorePoint(int sequenceNumber);

        public int StartCreate(string name) => SetRestorePoint(BeginSystemChange, name);

        public int FinishCreate() => SetRestorePoint(EndSystemChange, null);

        private int SetRestorePoint(int eventType, string name)
        {
            var info = new RestorePointInfo { EventType = eventType, RestorePointType = (int)SystemRestorePointType.ModifySettings,
                SequenceNumber = _sequenceNumber, Description = name };
            try
            {
                SRSetRestorePointW(ref info, out var status);
                _sequenceNumber = status.SequenceNumber;
                return status.Status;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return ErrorServiceDisabled;
            }
        }

        public List<SystemRestorePoint> GetRestorePoints()
        {
            var points = new List<SystemRestorePoint>();
            try
            {
                foreach (ManagementObject point in new ManagementClass(@"root\default", "SystemRestore", null).GetInstances())
                    points.Add(new SystemRestorePoint
                    {
                        Title = (string)point["Description"],
                        EventType = (SystemRestoreEventType)Convert.ToInt32(point["EventType"]),
                        Sequence = Convert.ToInt32(point["SequenceNumber"]),
                        PointType = (SystemRestorePointType)Convert.ToInt32(point["RestorePointType"]),
                        CreationTime = ManagementDateTimeConverter.ToDateTime((string)point["CreationTime"]).ToUniversalTime()
                    });
            }
            catch (Exception e) when (e is NotImplementedException || e is ManagementException)
            {
            }
            return points;
        }

        public bool Restore(int sequenceNumber)
        {
            try
            {
                return Convert.ToInt32(new ManagementClass(@"root\default", "SystemRestore", null).InvokeMethod("Restore", new object[] { (uint)sequenceNumber })) == 0;
            }
            catch (Exception e) when (e is NotImplementedException || e is ManagementException)
            {
                return false;
            }
        }

        public bool Remove(int sequenceNumber)
        {
            try
            {
                return SRRemoveRestorePoint(sequenceNumber) == 0;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
