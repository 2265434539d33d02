/*
 * Arguments carrying a user name; also the base of PrivacyProfileGetArgs.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class PrivacyProfileCheckArgs : DefaultArgs
    {
        public string UserName { get; set; }
    }
}
