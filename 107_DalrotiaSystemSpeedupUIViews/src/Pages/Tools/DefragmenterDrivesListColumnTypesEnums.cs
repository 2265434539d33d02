/*
 * Choices for what the first and second columns of the defragmenter drive list show.
 */
using System;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
	public enum DefragmenterDrivesListColumnOneContent
	{
		Checkboxes,
		Progress,
		Checkmarks
	}

	public enum DefragmenterDrivesListColumnTwoContent
	{
		LastDefragmentation,
		Fragmentation
	}
}
