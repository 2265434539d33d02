/*
 * Holds one process-wide DryIoc container, which Initialize builds from MEF-style export
 * attributes found in a fixed list of assemblies loaded from the application base directory. Every
 * read goes through Container, and that getter throws until Initialize has run, so Resolve and all
 * other consumers need Initialize first. UnInitialize clears the slot so that Initialize can run
 * again.
 */
#region Usings

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DryIoc.MefAttributedModel;
using IDryIocContainer = DryIoc.IContainer;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public static class DiContainer
    {
        #region Members

        private static IDryIocContainer _container;

        #endregion

        #region Properties

        public static IDryIocContainer Container
        {
            get
            {
                if (_container == null)
                {
                    throw new InvalidOperationException(
                        $"Container is not yet initialized. Method {nameof(Initialize)} must be called first.");
                }

                return _container;
            }
            // Only replacing a live container with another one is refused; assigning null always
            // succeeds, which is what UnInitialize relies on.
            internal set
            {
                if (_container != null && value != null)
                {
                    throw new InvalidOperationException(
                        $"Container is already initialized. Method {nameof(UnInitialize)} must be called first.");
                }

                _container = value;
            }
        }

        #endregion

        #region Methods

        public static object Resolve(Type type) => Container.Resolve(type);

        public static IDryIocContainer Initialize()
        {
            // This assignment throws if a container already exists, so a second Initialize without
            // UnInitialize fails before any assembly is loaded.
            Container = new DryIoc.Container().WithMefAttributedModel();

            string[] dllsThatContainExports =
            {
                "ProductLabel.Common.dll",
                "ProductLabel.dll",
                "Dalrotia.Spotlight.Bootstrapper.exe",
                "Dalrotia.Spotlight.Bootstrapper.Engine.dll",
                "Dalrotia.Spotlight.Bootstrapper.Core.dll",
                "Dalrotia.Spotlight.Bootstrapper.Logging.dll"
            };

            // Assembly.LoadFrom throws if a listed file is absent from the base directory.
            Container.RegisterExports(
                dllsThatContainExports.Select(
                    a => Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a))));

            return Container;
        }

        internal static void UnInitialize()
        {
            Container = null;
        }

        #endregion
    }

    #endregion
}
