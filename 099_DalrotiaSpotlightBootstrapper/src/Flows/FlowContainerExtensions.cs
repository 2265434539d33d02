/*
 * Chooses between a silent and an interactive installation flow by registering one of two
 * dependency sets in the DryIoc container and then resolving IFlow from it. IProgramOptions must
 * already be registered, and IFlow has no registration until one of the two Register methods has
 * run.
 */
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    public static class FlowContainerExtensions
    {
        public static IFlow ResolveFlow(this IContainer container)
        {
            // ProgramOptions can't be null
            IProgramOptions programOptions = container.Resolve<IProgramOptions>();
            // Silent mode always wins; otherwise only the default, begin-install and begin-repair
            // actions get the UI. For example, a repair with Silent false uses the UI flow, and
            // every other action runs silently.
            if (programOptions.Silent || !UiActions.Contains(programOptions.Action))
            {
                container.RegisterSilentFlowDependencies(programOptions);
            }
            else
            {
                container.RegisterUiFlowDependencies(programOptions);
            }

            return container.Resolve<IFlow>();
        }

        public static void RegisterUiFlowDependencies(this IContainer container, IProgramOptions programOptions)
        {
            container.Register<IMainWindowHelper, MainWindowHelper>();
            container.Register<INavigationService, NavigationService>();
            container.Register<ISpotlightOpener, SpotlightOpener>();
            container.Register<IFlow, UiFlow>();
            container.Register<IDispatcher, UiDispatcher>();
        }

        public static void RegisterSilentFlowDependencies(this IContainer container, IProgramOptions programOptions)
        {
            // The real opener is registered only when LaunchUi is set; otherwise the null opener
            // takes its place.
            container.Register(typeof(ISpotlightOpener), programOptions.LaunchUi ? typeof(SpotlightOpener) : typeof(NullSpotlightOpener));
            container.Register<IDispatcher, PassThruDispatcher>();
            container.Register<IFlow, SilentFlow>();
        }

        private static readonly BootstrapperAction[] UiActions =
        {
            BootstrapperAction.Default,
            BootstrapperAction.BeginInstall,
            BootstrapperAction.BeginRepair,
        };
    }
}
