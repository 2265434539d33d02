/*
 * Registry change-notification filter bits, matching the RegNotifyChangeKeyValue constants;
 * combine them with bitwise OR.
 */
using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
	[Flags]
	public enum RegChangeNotifyFilter
	{
		Key = 1,
		Attribute = 2,
		Value = 4,
		Security = 8
	}
}
