using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.Database
{
	/// <summary>
	/// Version and CanMigrate let the setup decide whether stored data of an older version can be
	/// migrated.
	/// </summary>
	public interface IDatabaseTable
	{
		string GetName();
        int Version();
		bool CanMigrate(int currentVersion);
		Dictionary<object, DatabaseDataType> Layout();
		List<Tuple<string, List<string>>> Index();
	}

	/// <summary>
	/// Adds hooks called after a table is created or migrated from previousVersion.
	/// </summary>
	public interface IDatabaseTableEx : IDatabaseTable
	{
		void AfterCreation(IDatabaseService database);

		void AfterMigration(IDatabaseService database, int previousVersion);
	}
}
