/*
 * Extends a package item with a minimum-version string and a prerequisite kind, and exposes both
 * through an interface built on the base item interface.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
	public class PrerequisitePackageItem : PackageItem, IPrerequisitePackageItem
	{
		/// <summary>
		/// Kept as plain text; nothing here parses or checks it.
		/// </summary>
		public string MinVerison { get; set; }

		public PrerequisiteType PrerequisiteType { get; set; }
	}

	public interface IPrerequisitePackageItem : IPackageItem
	{
		string MinVerison { get; set; }
		PrerequisiteType PrerequisiteType { get; set; }
	}
}
