/*
 * Declares the COM contract for the license backend: the numeric license codes it reports, and the
 * dual interface that CurrentLicense reads them through, so these values have to match what the
 * COM server returns.
 */
using System;
using System.Runtime.InteropServices;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Library;

// ReSharper disable CheckNamespace
namespace SpeedupInterface
{
    [ComVisible(true), Guid("D323A9CE-316C-4D77-863C-B6D6049F4928")]
    public enum LicenseTypes
    {
        LicPaidValid          = 0x1,
        LicPaidExpired        = 0x2,
        LicTrialValidUnused   = 0x3,
        LicTrialValidUsed     = 0x4,
        LicTrialExpired       = 0x5,
        LicError              = 0x6
    }

    [
    ComVisible(true),
    ComImport(),
    Guid("AF6A57A2-2414-4188-986F-1F55346E1ED8"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface ILicense
    {
        /// <summary>
        /// Late-bound callers reach Type through dispatch ID 205.
        /// </summary>
        [DispId(205)]
        LicenseTypes Type { get; }
    }
}
