namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	using System.Runtime.CompilerServices;
	/// <summary>
	/// zero flag always matches; combined flags need every bit set
	/// </summary>
	public static class InstallEndTrackingExtensions
	{
		// tells if flag is in value
		public static bool HasFlag( this InstallEndTracking value, InstallEndTracking flag ) => ( value & flag ) == flag;
	}
}
