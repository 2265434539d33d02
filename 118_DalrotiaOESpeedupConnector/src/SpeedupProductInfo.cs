/*
 * Finds the control-center executable of an installed speedup product. It reads the install folder
 * from the PATH value of a fixed HKLM registry key and returns the first of three known executable
 * names that exists there, checked in array order. Registry and file access go through wrappers
 * that MEF injects.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.OE.SpeedupConnector.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.SpeedupConnector
{
    [Export(typeof (ISpeedupProductInfo))]
    public class SpeedupProductInfo : ISpeedupProductInfo
    {
        private readonly IRegistryAccess registryAccess;
        private readonly ISystemIOWrapper systemIoWrapper;

        private readonly string[] allowedExecutableFileNames =
        {
            "quaneto.exe",
            "quaneto_internetsecuritysuite.exe",
            "quaneto_ultimateprotectionsuite.exe"
        };

        [ImportingConstructor]
        public SpeedupProductInfo(IRegistryAccess registryAccess, ISystemIOWrapper systemIoWrapper)
        {
            this.registryAccess = registryAccess;
            this.systemIoWrapper = systemIoWrapper;
        }

        /// <summary>
        /// Returns null when PATH is null or empty, or when none of the names exists. For example,
        /// if the folder holds only the second name, the first FileExists fails and the combined
        /// path for quaneto_internetsecuritysuite.exe is returned.
        /// </summary>
        public string ControlCenterPath
        {
            get
            {
                var productInstallPath = ReadProductInfoFromRegistry("PATH");
                if (String.IsNullOrEmpty(productInstallPath))
                {
                    return null;
                }

                foreach (var fileName in allowedExecutableFileNames)
                {
                    var currentFilePath = Path.Combine(productInstallPath, fileName);
                    if (systemIoWrapper.FileExists(currentFilePath))
                    {
                        return currentFilePath;
                    }
                }
                
                return null;
            }
        }

        private string ReadProductInfoFromRegistry(string valueName)
        {
            return registryAccess.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DalrotiaSpeedup\DalrotiaSpeedup", valueName);
        }
    }
}
