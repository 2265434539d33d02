 /*
  * Serializable reply from GetApplications: a list of apps, each pairing a name with a list of
  * process name strings.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class AppInfo
    {
        public string Name { get; set; }
        public List<String> Processes { get; set; }
    }

    [Serializable()]
    public class AppsInfoResponse : DefaultResponse
    {
        public List<AppInfo> Apps { get; set; }
    }
}
