/*
 * Builds product, file, service, task and mutex names from a product object taken from the
 * ProductLabel assembly. The first read of any name property loads that assembly, picks a concrete
 * class implementing IProduct and instantiates it; later reads reuse that instance. Most names are
 * CompanyName or ProductName joined with fixed text, many through ExecutablePrefix, so they all
 * follow the label together.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

/// <summary>
/// This class returns product related names and Ids. It uses information from the ProductLabel assembly,
/// which contains these definitions.
/// </summary>
public static class ProductDefinitions
{
    /// <summary>
    /// Only the name without extension is passed to AppDomain.Load, so the .dll suffix is stripped
    /// before use.
    /// </summary>
    private const string ProductLabelAssemblyName = "ProductLabel.dll";

    private static IProduct _product;

    private static IProduct Product
    {
        // A throw from CreateProduct reaches the caller of whichever name property was read, and
        // since nothing was stored, the next read tries again.
        get => _product ??= CreateProduct();
    }

    private static IProduct CreateProduct()
    {
        var label = AppDomain.CurrentDomain.Load(global::System.IO.Path.GetFileNameWithoutExtension(ProductLabelAssemblyName));
        // First throws InvalidOperationException when no loadable concrete IProduct type exists;
        // if there are several, the order returned by GetTypes decides which one is used.
        var product = LoadableTypes(label)
            .First(x => typeof(IProduct).IsAssignableFrom(x) && x.IsClass);

        // Activator.CreateInstance needs a public parameterless constructor on the chosen type.
        return (IProduct)Activator.CreateInstance(product);
    }

    // The label's style class names WPF types; where WPF is missing (Mono) the other types still load.
    private static Type[] LoadableTypes(System.Reflection.Assembly assembly)
    {
        // When some types fail to load, the exception still lists the loaded ones, with nulls for
        // the failed ones, and the nulls are dropped here.
        try { return assembly.GetTypes(); }
        catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }

    public static string CompanyName => Product.CompanyName;
    public static string ProductName => Product.ProductName;
    /// <summary>
    /// Joined with no separator: company "Foo" and product "Bar" give "FooBar", while
    /// ServiceDisplayName gives "Foo Bar".
    /// </summary>
    public static string ServiceName => CompanyName + ProductName;
    public static string ServiceWorkerFileName => ExecutablePrefix + "Service.Worker.exe";
    public static string ServiceDisplayName => CompanyName + " " + ProductName;
    public static string InstallerSystrayAutoStartTask => Product.InstallerSystrayAutoStartTask;
    public static string UpdaterServiceName => CompanyName + ProductName + "Updater";
    public static string FallbackUpdaterServiceName => CompanyName + "FallbackUpdater";
    public static string FallbackUpdaterServiceDescription => CompanyName + " Fallback Updater";
    public static string FallbackUpdaterUninstallKeyName => CompanyName + " Fallback Updater";
    public static string FallbackUpdaterExecutableName => ExecutablePrefix + "FallbackUpdater.exe";
    /// <summary>
    /// The Global\ prefix puts the mutex in the global kernel namespace, so it is shared across
    /// sessions; the fixed suffix after @ keeps the name distinct.
    /// </summary>
    public static string FallbackUpdaterInstallerMutexName => @"Global\" + ExecutablePrefix + @"FallbackUpdaterInstaller@abff403a-9b56-48e6-8753-10fb19692501";
    /// <summary>
    /// This is a process name, so unlike MainUiFileName it has no .exe extension.
    /// </summary>
    public static string MainUiProcessName => ExecutablePrefix + "UI.Application";
    public static string MigrationCleanupServiceName => CompanyName + "MigrationCleanup";
    public static string MigrationCleanupServiceDescription => CompanyName + " Migration Cleanup";
    public static string VpnServiceName => CompanyName + "PhantomVPN";
    public static string OptimizerServiceName => CompanyName + "OptimizerHost";
    public static string ShortcutName => CompanyName + ".lnk";

    /// <summary>
    /// For company "Foo" this is "Foo.Spotlight.", which makes ServiceFileName
    /// "Foo.Spotlight.Service.exe".
    /// </summary>
    public static string ExecutablePrefix => CompanyName + ".Spotlight.";
    public static string ServiceFileName => ExecutablePrefix + "Service.exe";
    public static string SystrayFileName => ExecutablePrefix + "Systray.Application.exe";
    public static string BootstrapperExecutableName => ExecutablePrefix + "Bootstrapper.exe";
    public static string UpdaterFileName => ExecutablePrefix + "Common.Updater.exe";
    public static string MainUiFileName => ExecutablePrefix + "UI.Application.exe";

    public static string FallbackUpdaterScheduledTaskName => CompanyName + "_FallbackUpdater";
    /// <summary>
    /// Task names use underscores, so company "Foo" and product "Bar" give "Foo_Bar_Maintenance".
    /// </summary>
    public static string MaintenanceScheduledTaskName => CompanyName + "_" + ProductName + "_Maintenance";
    public static string ServiceWatchdogScheduledTaskName => CompanyName + "_" + ProductName + "_Service_SCM_Watchdog";
    public static string SystrayScheduledTaskName => CompanyName + "_" + ProductName + "_Systray";
    public static string UpdaterScheduledTaskName => CompanyName + "_" + ProductName + "_Update";
    public static string SystemSpeedupVerifyTaskName => CompanyName + "SystemSpeedupVerify";
    public static string MigrationCleanupScheduledTaskName => CompanyName + "_MigrationCleanup";
}
