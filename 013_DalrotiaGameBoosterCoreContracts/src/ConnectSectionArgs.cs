/*
 * Argument for ILicenseServiceBase.OpenConnect, naming which ConnectSection to open.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ConnectSectionArgs
    {
        public ConnectSection Section { get; set; }
    }
}
