/*
 * Certificate common names kept as constants, fit to pass as the accepted names to a signature
 * check.
 */
namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
	public static class KnownCommonNames
	{
		public const string DalrotiaGmbH = "Dalrotia Operations GmbH";

		public const string DalrotiaGmbHCoKG = "Dalrotia Operations GmbH & Co. KG";

		public const string Microsoft = "Microsoft Corporation";
	}
}
