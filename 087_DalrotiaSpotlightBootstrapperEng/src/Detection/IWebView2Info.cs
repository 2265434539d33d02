namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
	/// <summary>
	/// Provides information about the WebView2 runtime.
	/// </summary>
	public interface IWebView2Info
	{
		/// <summary>
		/// Whether the runtime is available.
		/// </summary>
		bool IsAvailable { get; }

		/// <summary>
		/// Gets the runtime version.
		/// </summary>
		string GetVersion();
	}
}
