/*
 * Lists the subfolder items under a path and returns a ThisComputerItem.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
	public interface IDirectoryView
	{
		List<DirectoryItem> GetSubFolders(string path);
        ThisComputerItem GetThisComputer();
	}
}
