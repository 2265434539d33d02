using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Reads the app info entries, keyed by app group name, so callers look them up by group rather
    /// than by individual app.
    /// </summary>
    public interface IAppInfoReader
    {
        /// <summary>
        /// Read appinfos.
        /// </summary>
        /// <returns>appgroupname to appinfo map</returns>
        Dictionary<string, AppInfo> ReadAppInfos();
    }
}
