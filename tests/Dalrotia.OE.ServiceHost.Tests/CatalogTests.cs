using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class CatalogTests
    {
        private static object Call(object target, string name) =>
            (target as Type ?? target.GetType()).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target is Type ? null : target, null);

        [Fact]
        public void HostCatalog_ComposesEveryHandlerAndRepository()
        {
            // ServiceHost.Initialize up to its first GetExportedValue calls: the catalog of the assemblies beside the exe, then
            // the values the host composes itself (ACP broker, endpoint repository, browser monitor...). ACP caching is off so
            // that no cache file is written to the product's data folder.
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            OeSharedSettingsAccessor.Instance.Set("Acp.Launcher.Caching.Disabled", "true");
            var host = new ServiceHost(null);
            Call(typeof(ServiceHost), "InitializeSerializer");
            var container = DiContainer.CompositionContainer = (CompositionContainer)Call(typeof(ServiceHost), "CreateCompositionContainer");
            typeof(ServiceHost).GetField("sessionManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, container.GetExportedValue<ISessionManager>());
            Call(host, "ComposeExportedValues");

            var failed = new List<string>();
            var resolved = new List<string>();
            foreach (var part in container.Catalog.Parts)
            foreach (var export in part.ExportDefinitions)
            {
                try
                {
                    var import = new ImportDefinition(e => e.ContractName == export.ContractName, export.ContractName, ImportCardinality.ZeroOrMore, false, false);
                    container.GetExports(import).Select(e => e.Value).ToList();
                    resolved.Add(export.ContractName);
                }
                catch (CompositionException e)
                {
                    if (!e.Message.Contains("kernel32")) // parts calling Windows' own DLLs (Authenticode checks) can't be made here
                        failed.Add(part.ToString());
                }
            }

            // Made by their factories (AvStatusReporterFactory, DelayedRegistryMonitorFactory) from a path or key; nothing imports them.
            Assert.Equal(new[] { "Dalrotia.OE.AvConnector.AvStatusReporter", "Dalrotia.OE.WinCore.Utility.RegistryValueWatcher" }, failed.Distinct().OrderBy(p => p));
            // The launcher's ACP repositories and the backend message handlers the host resolves in Initialize/CreateRepositories.
            Assert.True(resolved.Count(c => c.StartsWith("Dalrotia.Acp.IResourceRepository")) >= 20);
            foreach (var contract in new[] { typeof(Communicator.Interface.ICommunicator), typeof(ILicenseUpdateHandler), typeof(IRestartComputerMessageHandler),
                         typeof(ISystrayStartHandler), typeof(IUpdateManager), typeof(Deploy.IServicesListManager), typeof(Communicator.Interface.ISecureConnection) })
                Assert.Contains(AttributedModelServices.GetContractName(contract), resolved);
            Assert.Single(container.GetExportedValues<Acp.IResourceRepository<UiTabData>>());
            Assert.IsType<PersistentIpmStorage>(container.GetExportedValue<AcpMessageRepository.IIpmStorage>());
            container.Dispose();
        }
    }
}
