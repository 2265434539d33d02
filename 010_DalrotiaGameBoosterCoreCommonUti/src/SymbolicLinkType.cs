/*
 * Says whether a symbolic link points to a file or to a directory.
 */
namespace Dalrotia.GameBooster.Core.CommonUtils
{
	public enum SymbolicLinkType
	{
		File,
		Directory
	}
}
