/*
 * Reads app info records into a dictionary keyed by string.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppInfoReader
    {
        Dictionary<string,AppInfo> ReadAppInfos();
    }
}
