/*
 * Reports the product's license state as bit flags. CurrentLicense creates the COM license object
 * by class ID, reads its Type and maps each backend code to a combined LicenseType, and IsValid
 * and IsExpired test single bits of that result. Each read of these properties creates a new COM
 * object and writes a log entry. RegInfoBlob separately reads a fixed-size binary value from the
 * machine-wide registry.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Win32;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Library
{
    public class License
    {
        /// <summary>
        /// The first five members are single bits and the rest combine them, so a one-bit test
        /// matches several states: TrialUsed is 1|4|16 = 21 and carries the Valid bit 4, so IsValid
        /// is true for it.
        /// </summary>
        [Flags]
        public enum LicenseType
        {
            Trial          = 1 << 0,
            Paid           = 1 << 1,
            Valid          = 1 << 2,
            Expired        = 1 << 3,
            Used           = 1 << 4,

            /// <summary>
            /// Error (8|32 = 40) and Failed (8|32|64 = 104) both carry the Expired bit 8, so
            /// IsExpired is true for them, and bit 64 tells a creation failure apart from a backend
            /// error.
            /// </summary>
            Error          = 1 << 3 | 1 << 5,
            TrialUsed      = 1 << 4 | 1 << 2 | 1 << 0,
            TrialUnused    = 1 << 2 | 1 << 0,
            TrialExpired   = 1 << 3 | 1 << 0,
            PaidValid      = 1 << 2 | 1 << 1,
            PaidExpired    = 1 << 3 | 1 << 1,
            Failed         = 1 << 3 | 1 << 5 | 1 << 6
        }

        private const string RegBasePath = @"Software\Dalrotia\";
        private const string RegSpeedupPath = "Speedup";
        private const string RegValInfoBlob = "Information";
        private const int RegInfoBlobSize = 3581;

        /// <summary>
        /// Yields null if the key is missing, the value isn't binary, or its length isn't
        /// RegInfoBlobSize; otherwise yields the raw bytes.
        /// </summary>
        public static byte[] RegInfoBlob
        {
            get
            {
                var regKey = Registry.LocalMachine.OpenSubKey(RegBasePath + RegSpeedupPath);
                if (regKey == null)
                    return null;
                if (regKey.GetValueKind(RegValInfoBlob) != RegistryValueKind.Binary)
                    return null;
                object buf = regKey.GetValue(RegValInfoBlob);
                if (!(buf is byte[]))
                    return null;
                var rawInfoData = (byte[]) buf;
                if (rawInfoData.Length != RegInfoBlobSize)
                    return null;
                return rawInfoData;
            }
        }

        public static bool IsValid
        {
            get { return (CurrentLicense & LicenseType.Valid) != 0; }
        }

        public static bool IsExpired
        {
            get { return (CurrentLicense & LicenseType.Expired) != 0; }
        }

        public static LicenseType CurrentLicense
        {
            get
            {
                ILicense license;
                // Activation or the cast to the interop class can throw; the error is logged and
                // reported as Failed rather than rethrown.
                try
                {
                    // License = ClassID { CCB10C02-A59F-416E-8ED5-4C69C7717E54 }
                    license = (SpeedupInterface.License) Activator.CreateInstance(
                                            Type.GetTypeFromCLSID(new Guid("CCB10C02-A59F-416E-8ED5-4C69C7717E54")));
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.Spw, "GetLicense failed: " + e.Message);
                    return LicenseType.Failed;
                }
                Log.Info(LogModule.Spw, "Speedup license: " + license.Type);

                switch (license.Type)
                {
                    case LicenseTypes.LicPaidValid:
                        return LicenseType.PaidValid;

                    case LicenseTypes.LicPaidExpired:
                        return LicenseType.PaidExpired;

                    case LicenseTypes.LicTrialValidUnused:
                        return LicenseType.TrialUnused;

                    case LicenseTypes.LicTrialValidUsed:
                        return LicenseType.TrialUsed;

                    case LicenseTypes.LicTrialExpired:
                        return LicenseType.TrialExpired;

                    // LicError and any code not listed above become Error.
                    default: // LicenseTypes.LicError
                        return LicenseType.Error;
                }
            }
        }
    }
}
