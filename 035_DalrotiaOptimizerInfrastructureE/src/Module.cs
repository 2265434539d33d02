/*
 * Wires the exception infrastructure into Unity: one ExceptionService per container and, when the
 * dialog is wanted, a new ReleaseExceptionWindow per resolve sharing one
 * ReleaseExceptionViewModel.
 */
using System;
using Dalrotia.Optimizer.Infrastructure.Common;
using Microsoft.Practices.Unity;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public class Module : UnityModule
    {
        public void Initialize(bool showExceptionDialog)
        {
            // Resolving right after registration creates the singleton during initialization
            // instead of on first use.
            Container.RegisterType<IExceptionService, ExceptionService>(new ContainerControlledLifetimeManager()).Resolve<IExceptionService>();

            //register ExceptionWindow
            if (showExceptionDialog)
            {
                Container.RegisterType<ReleaseExceptionWindow>(new TransientLifetimeManager());
                Container.RegisterType<ReleaseExceptionViewModel>(new ContainerControlledLifetimeManager()).Resolve<ReleaseExceptionViewModel>();
            }
       }

        public override void Initialize()
        {
           Initialize(true);
        }
    }
}
