/*
 * Abstract column types; TableHelper maps each one to an SQL column declaration.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
	public enum DatabaseDataType
	{
		PrimaryKey,
		Integer,
		Bool,
		String,
		DateTime,
		Long
	}
}
