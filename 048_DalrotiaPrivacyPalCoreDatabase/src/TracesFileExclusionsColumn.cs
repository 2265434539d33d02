/*
 * Names four file exclusion fields as integers, from Id at zero to ExcludedAt at three.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesFileExclusionsColumn
	{
		Id = 0,
		TracesType = 1,
		FileName = 2,
		ExcludedAt = 3
	}

#endregion
}
