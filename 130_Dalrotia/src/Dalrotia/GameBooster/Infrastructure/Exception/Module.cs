/*
 * Registers the exception service with the Unity container as a single shared instance and
 * resolves it at once, so it is created during initialization. If the dialog is enabled, it also
 * registers the release exception window and its view model. The parameterless override always
 * enables the dialog.
 */
using Dalrotia.GameBooster.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public class Module : UnityModule
    {
        public void Initialize(bool showExceptionDialog)
        {
            Container.RegisterType<IExceptionService, ExceptionService>(new ContainerControlledLifetimeManager())
                .Resolve<IExceptionService>();

            if (showExceptionDialog)
            {
                Container.RegisterType<ReleaseExceptionWindow>(new TransientLifetimeManager());

                // The view model is one shared instance, resolved here so it exists before any
                // exception occurs. The window is transient, so each resolve returns a new window.
                Container.RegisterType<ReleaseExceptionViewModel>(new ContainerControlledLifetimeManager())
                        .Resolve<ReleaseExceptionViewModel>();
            }
        }

        public override void Initialize()
        {
           Initialize(true);
        }
    }
}
