/*
 * Defines a factory contract whose Create method returns an IRunner instance.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;


namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate;

public interface ISecureRunnerFactory
{
    IRunner Create();
}
