/*
 * Declares a Create method that returns a mutable List of IVerificationInfo items.
 */
using Dalrotia.Spotlight.Bootstrapper.Logging;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{

    public interface IVerificationInfoCreator
    {
        List<IVerificationInfo> Create();
    }
}
