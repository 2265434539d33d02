/*
 * Decides whether one prerequisite should be installed, and whether a set of prerequisites can be
 * fulfilled given the stored service model list.
 */
using Dalrotia.OE.WinCore;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IPrerequisiteChecker
    {
        bool ShouldBeInstalled(PrerequisiteData prerequisiteData);
        bool CanFulfillPrerequisites(IEnumerable<PrerequisiteData> prerequisites,
            IServiceModelListStorage serviceModelListStorage);
    }
}
