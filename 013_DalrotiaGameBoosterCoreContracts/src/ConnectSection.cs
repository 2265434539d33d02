/*
 * Targets passed through ConnectSectionArgs, numbered from Login = 0 up to Unlock = 6.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public enum ConnectSection
    {
        Login = 0,
        Dashboard,
        BuyUrl,
        LaunchWeb,
        Register,
        Account,
        Unlock
    }
}
