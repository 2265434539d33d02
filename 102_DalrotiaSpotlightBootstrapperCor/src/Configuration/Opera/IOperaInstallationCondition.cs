/*
 * Contract for one yes/no check that must pass before the Opera package is created.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera
{
    public interface IOperaInstallationCondition
    {
        bool IsMet();
    }
}
