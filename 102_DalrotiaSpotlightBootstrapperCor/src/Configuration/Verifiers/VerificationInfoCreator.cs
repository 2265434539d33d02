/*
 * Builds the list of verification info objects (country, OS, free space, other security apps) and
 * is exported to DryIoc as IVerificationInfoCreator.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    [ExportEx(typeof(IVerificationInfoCreator))]
    public class VerificationInfoCreator : IVerificationInfoCreator
    {
        public List<IVerificationInfo> Create()
        {
            // Each call returns a new list in this fixed order, and the security-app list is
            // fetched again every time.
            return new List<IVerificationInfo>
            {
                new SupportedCountryVerificationInfo(),
                new OsVerificationInfo("6.1.7601"),
                new FreeSpaceVerificationInfo(3),
                new AnotherSecurityAppVerificationInfo(AnotherSecurityAppListProvider.GetSecurityAppList())
            };
        }
    }
}
