namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Operation types used in context initialization
	/// </summary>
	public enum OperationType
	{
		/// <summary>
		/// No values are given explicitly, so inserting a member shifts every later number; append
		/// new members just before Unknown.
		/// </summary>
		Install,
		Reinstall,
		Uninstall,
		Repair,
		Migrate,
		Rollback,
		Update,
		MigrateToAvirast,
		Unknown,
		ModuleDownload,
		ModulePatch,
		DalrotiaMigrationCleanup,
		AvirastMigration = MigrateToAvirast
	}
}
