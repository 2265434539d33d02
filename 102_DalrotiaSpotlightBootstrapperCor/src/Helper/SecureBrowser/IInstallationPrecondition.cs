/*
 * One condition checked before installing, and IsMet reports it as a bool.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
    internal interface IInstallationPrecondition
    {
        bool IsMet();
    }
}
