using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The host services (095) as the host program (120) joins them: the database module first (the host's
    /// RegisterDatabase then keeps it), brain.sqlite in a temp folder, then the host Module resolved from Unity.</summary>
    public abstract class HostModuleTests : IDisposable
    {
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), "ssh-" + Guid.NewGuid().ToString("N"));
        protected readonly UnityContainer _container = new UnityContainer();

        protected HostModuleTests()
        {
            Directory.CreateDirectory(_dir);
            _container.RegisterType<IModule, Module>(typeof(Module).FullName, new ContainerControlledLifetimeManager());
            var db = (Module)_container.Resolve<IModule>(typeof(Module).FullName);
            db.DatabaseName = Path.Combine(_dir, "brain.sqlite");
            db.Initialize();
            _container.Resolve<HostModule>().Initialize();
        }

        public void Dispose()
        {
            _container.Resolve<IDatabaseService>().Dispose();
            _container.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
