/*
 * Checks the given prerequisite data and returns a boolean result.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IPrerequisiteChecker
    {
        bool Check(PrerequisiteData prerequisiteData);
    }
}
