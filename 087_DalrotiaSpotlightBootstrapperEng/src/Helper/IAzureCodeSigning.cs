namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides support for Azure code signing method. 
	/// </summary>
	public interface IAzureCodeSigning
	{ 
		/// <summary>
		/// Checks support for Azure code signning SignTool method.
		/// </summary>
		/// <returns><c>true</c> if sign tool found and is suitable. <c>false otherwise.</c></returns>
		bool IsSupported();
	}
}
