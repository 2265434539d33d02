/*
 * Builds the Device description for this machine. Name, ids, agent version and OS data are
 * gathered once into a static template. A Full request refreshes country, type and hardware
 * details on that template in place. Every call then clones the template and adds per-call values:
 * browser, screen and MAC data when a user SID is given, the UCRT flag, and experiment id and
 * group. The template is shared static state, so a Full call changes what later non-Full calls
 * clone.
 */
using System;
using System.Linq;
using System.Management;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using CPU = Dalrotia.Acp.Resources.ConnectServices.CPU;
using MemoryInfo = Dalrotia.Acp.Resources.ConnectServices.MemoryInfo;

namespace Dalrotia.OE.WinCore.AcpResourceFactories
{
    public static class DeviceFactory
    {
        /// <summary>
        /// Built by the first Create call and updated in place by each Full call.
        /// </summary>
        private static Device staticDeviceData;

        /// <summary>
        /// Create treats every value other than Full the same way, skipping the hardware refresh.
        /// </summary>
        public enum CreationFlags
        {
            Full,
            DataRelevantForClientUpdates,
            // Members the service host (061) uses that the enum lacked.
            None
        }

        public static Device Create(CreationFlags creationFlags, string userSid, IExperimentHelper experimentHelper )
        {
            if (staticDeviceData == null)
                staticDeviceData = CreateDeviceData();
            
            // Non-Full calls reuse whatever country and hardware data the last Full call stored.
            if (creationFlags == CreationFlags.Full)
                UpdateDeviceData(staticDeviceData);

            // Per-call values below are written to the object Clone returns rather than to
            // staticDeviceData directly.
            var device = (Device) staticDeviceData.Clone();

            // User-specific data is added only when a SID is given, and the browser lookup is done
            // for that SID.
            if (userSid != null)
            {
                device.Others.Browsers = BrowserInfo.Instance.GetInstalledBrowsersData(userSid);
                device.Others.ScreenResolution = Utility.HardwareDeviceInfo.PrimaryScreenResolution;
                device.Others.MacAddresses = MacAddressProvider.Instance.GetMacAddresses().Select(m => m.ToString()).ToList();
            }
            // Set on every call, whatever the flags or SID.
            device.Others.Ucrt = UcrtDetector.IsUniversalCRuntimeInstalled();

            // Experiment values are copied only when the helper keeps or has a new local id, and
            // an empty id or group leaves the clone's existing value in place.
            if (experimentHelper.KeepLocalExperimentId || experimentHelper.HasNewLocalExperimentId)
            {
                string localExperimentId = experimentHelper.GetExperimentId();
                if (!string.IsNullOrEmpty(localExperimentId))
                {
                    device.Others.ExperimentId = localExperimentId;
                }

                string localExperimentGroup = experimentHelper.GetExperimentGroup();
                if (!string.IsNullOrEmpty(localExperimentGroup))
                {
                    device.Others.ExperimentGroup = localExperimentGroup;
                }
            }

            return device;
        }

        private static Device CreateDeviceData()
        {
            return new Device
            {
                Name = DeviceInformation.Instance.DeviceName,
                HardwareId = DeviceInformation.Instance.DeviceId,
                AgentVersion = OeProductInfo.Instance.CurrentVersion.ToString(),
                AgentLanguage = OeProductInfo.Instance.Culture.GetShortLanguageWithDash(),
                DownloadSource = OeSharedSettings.DownloadSource,
                Os = "windows",
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsType = WindowsInfo.OsType.ToString().ToLower(),
            };
        }

        private static void UpdateDeviceData(Device device)
        {
            // Uses the same short language helper as AgentLanguage, but reads the device culture
            // rather than the product culture.
            device.Country = DeviceInformation.Instance.Culture.GetShortLanguageWithDash();
            device.Type = DeviceInformation.Instance.DeviceType?.ToLower();

            device.Brand = Utility.HardwareDeviceInfo.Motherboard.Manufacturer;
            device.Model = Utility.HardwareDeviceInfo.Motherboard.Product;

            device.Others = new Device.OthersData
            {
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsType = staticDeviceData.OsType,
                MotherBoard = new MotherBoard
                {
                    Brand= Utility.HardwareDeviceInfo.Motherboard.Manufacturer,
                    Model= Utility.HardwareDeviceInfo.Motherboard.Product,
                },
                Cpu = new CPU
                {
                    Frequency = ToInt32(Utility.HardwareDeviceInfo.Processor.MaxClockSpeed),
                    Name = Utility.HardwareDeviceInfo.Processor.Name,
                    Threads = ToInt32(Utility.HardwareDeviceInfo.Processor.NumberOfCores),
                },
                Memory = new MemoryInfo
                {
                    TotalSize = ToKiloBytes(Utility.HardwareDeviceInfo.TotalMemory),
                    Frequency = ToInt32(Utility.HardwareDeviceInfo.MemoryFrequency),
                },
                GraphicCards = Utility.HardwareDeviceInfo.GraphicCards,
                Disks = Utility.HardwareDeviceInfo.HardDisksInfo,
            };
        }

        private static readonly IDataStorage DataStorage = new DataStorage();

        /// <summary>
        /// Returns -1 for null or empty input to mark an unknown value; for example "3600" gives
        /// 3600, and non-numeric text makes Int32.Parse throw FormatException.
        /// </summary>
        private static int ToInt32(string value)
        {
            if (string.IsNullOrEmpty(value))
                return -1;
            return Int32.Parse(value);
        }

        /// <summary>
        /// Integer division truncates, so "17179869184" gives 16777216 and "1500" gives 1; null or
        /// empty gives -1.
        /// </summary>
        private static long ToKiloBytes(string value)
        {
            if (string.IsNullOrEmpty(value))
                return -1;
            return Int64.Parse(value)/1024;
        }
    }
}
