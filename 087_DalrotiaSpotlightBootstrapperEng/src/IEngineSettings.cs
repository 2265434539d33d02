namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Engine configurable settings
	/// </summary>
	public interface IEngineSettings
	{
		/// <summary>
		/// When set to true skips package downloading
		/// </summary>
		bool IsDownloadDisabled { get; }
	}
}
