/*
 * Installs and removes the Windows service that runs the bootstrapper executable with a
 * migration-cleanup argument from a fixed folder under Program Files. The public constructor
 * passes the service name, description, executable and company from ProductDefinitions to the
 * internal one, which builds the path. Install reports success without changes when a service of
 * that name already exists, so an existing service keeps its old settings.
 */
using System.Linq;
using System.ServiceProcess;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup
{
  [ExportEx(typeof (IMigrationCleanupWindowsService))]
  internal sealed class MigrationCleanupWindowsService : IMigrationCleanupWindowsService
  {
    private readonly IWindowsServiceUtils _services;
    private readonly string _name;
    private readonly string _description;

    public MigrationCleanupWindowsService(IWindowsServiceUtils services, IEnvironment environment)
      : this(ProductDefinitions.MigrationCleanupServiceName, ProductDefinitions.MigrationCleanupServiceDescription, ProductDefinitions.BootstrapperExecutableName, ProductDefinitions.CompanyName, services, environment)
    {
    }

    internal MigrationCleanupWindowsService(
      string name,
      string description,
      string executableFileName,
      string companyName,
      IWindowsServiceUtils services,
      IEnvironment environment)
    {
      this._name = name;
      this._description = description;
      // Folds Path.Combine over the four parts, e.g. "C:\Program Files", "Co", "Migration
      // Cleanup", "setup.exe" give "C:\Program Files\Co\Migration Cleanup\setup.exe".
      this.ExecutablePath = new string[4]{ environment.ProgramFilesPath, companyName, "Migration Cleanup", executableFileName }. Aggregate<string>(new System.Func<string, string, string>(System.IO.Path.Combine));
      this._services = services;
    }

    public string ExecutablePath { get; }

    public bool Install()
    {
      if (this._services.Exists(this._name))
        return true;
      // Only a failed install returns false; the outcomes of the recovery and delayed-start steps
      // after it are not checked.
      if (!this._services.Install(this.ExecutablePath, "CleanupAvirastMigration=true", this._name, this._description, ServiceStartMode.Automatic))
        return false;
      // Recovery actions restart the service after the first and second failures and take no
      // action after that, each with zero delay.
      this._services.SetFailureActions(this._name, string.Empty, new WindowsServiceUtils.ScAction[3]
      {
        new WindowsServiceUtils.ScAction() { Type = WindowsServiceUtils.ScActionType.Restart, Delay = 0 },
        new WindowsServiceUtils.ScAction() { Type = WindowsServiceUtils.ScActionType.Restart, Delay = 0 },
        new WindowsServiceUtils.ScAction() { Type = WindowsServiceUtils.ScActionType.None, Delay = 0 }
      });
      this._services.SetServiceToStartDelayed(this._name);
      return true;
    }

    public void Uninstall() => this._services.Delete(this._name);
  }
}
