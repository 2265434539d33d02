/*
 * Builds the device report command for a user by merging hardware and OS details, gathered once
 * per factory instance, with values read fresh on every call. CreateDeviceUpdateData is the entry
 * point: it fetches the lazily built template, takes its Clone() result, then overwrites the
 * per-call fields on that result. The factory is exported through MEF, and its storage dependency
 * is supplied by the importing constructor.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.Acp.Resources.ConnectServices;


namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IDeviceUpdateDataFactory))]
    public class DeviceUpdateDataFactory : IDeviceUpdateDataFactory
    {
        private readonly IDataStorage dataStorage;

        /// <summary>
        /// Null until the first CreateDeviceUpdateData call, and never rebuilt after that, so
        /// hardware changes made later are not picked up.
        /// </summary>
        private DevUpdateDataCommand staticDevUpdateDataInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceUpdateDataFactory"/> class.
        /// </summary>
        [ImportingConstructor]
        public DeviceUpdateDataFactory(IDataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        public DevUpdateDataCommand CreateDeviceUpdateData(string userSid)
        {
            var devUpdateData = GetStaticDevUpdateData(userSid);

            // This runs after the template is fetched, so the per-call values replace whatever the
            // template held, including UserSid.
            UpdateDynamicData(devUpdateData, userSid);

            return devUpdateData;
        }

        private DevUpdateDataCommand GetStaticDevUpdateData(string userSid)
        {
            if (staticDevUpdateDataInformation == null)
            {
                staticDevUpdateDataInformation = CreateStaticDevUpdateData(userSid);
            }

            // Callers get the Clone() result, not the cached object itself. The as cast yields
            // null if Clone returns some other type.
            return staticDevUpdateDataInformation.Clone() as DevUpdateDataCommand;
        }

        private DevUpdateDataCommand CreateStaticDevUpdateData(string userSid)
        {
            // UserSid here is the first caller's SID. Later calls reset it in UpdateDynamicData.
            // Numeric hardware fields that are missing become -1 through the helpers below.
            var devUpdateData = new DevUpdateDataCommand
            {
                DeviceId = DeviceInformation.Instance.DeviceId,
                DeviceName = DeviceInformation.Instance.DeviceName,
                OSVersion = Environment.OSVersion.Version.ToString(),
                OsType = WindowsInfo.OsType.ToString().ToLower(),
                ServicePack = Environment.OSVersion.ServicePack,
                MotherBoard = new MotherBoard
                    {
                        Brand = Utility.HardwareDeviceInfo.Motherboard.Manufacturer,
                        Model = Utility.HardwareDeviceInfo.Motherboard.Product
                    },
                CPU = new CPU
                {
                    Frequency = ToInt32(Utility.HardwareDeviceInfo.Processor.MaxClockSpeed),
                    Name = Utility.HardwareDeviceInfo.Processor.Name,
                    Threads = ToInt32(Utility.HardwareDeviceInfo.Processor.NumberOfCores)
                },
                Memory = new MemoryInfo
                {
                    TotalSize = ToKiloBytes(Utility.HardwareDeviceInfo.TotalMemory),
                    Frequency = ToInt32(Utility.HardwareDeviceInfo.MemoryFrequency)
                },
                GraphicCards = Utility.HardwareDeviceInfo.GraphicCards,
                Disks = Utility.HardwareDeviceInfo.HardDisksInfo,
                PartnerId = "dalrotia",
                UserSid = userSid
            };
    
            return devUpdateData;
        }

        private void UpdateDynamicData(DevUpdateDataCommand devUpdateData, string userSid)
        {
            devUpdateData.Browsers = BrowserInfo.Instance.GetInstalledBrowsersData(userSid);
            devUpdateData.ScreenResolution = Utility.HardwareDeviceInfo.PrimaryScreenResolution;
            devUpdateData.Partitions = Utility.HardwareDeviceInfo.Partitions;
            devUpdateData.UserSid = userSid;
            // A missing TrackingId property becomes an empty string, so this field is never null.
            devUpdateData.TrackingId = dataStorage.GetApplicationProperty("TrackingId") ?? string.Empty;
        }

        /// <summary>
        /// Returns -1 for null or empty input. Otherwise int.Parse throws on non-numeric text, for
        /// example "3400" gives 3400 but "3.4" throws.
        /// </summary>
        private int ToInt32(string value)
        {
            if (string.IsNullOrEmpty(value))
                return -1;

            return int.Parse(value);
        }

        /// <summary>
        /// Integer division truncates, so "1500" gives 1 and "2048" gives 2. Null or empty input
        /// gives -1.
        /// </summary>
        private long ToKiloBytes(string value)
        {
            if (string.IsNullOrEmpty(value))
                return -1;

            return long.Parse(value) / 1024;
        }
    }
}
