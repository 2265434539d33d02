namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// A progress offset that is kept across retries.
	/// </summary>
	public interface IProgressOffset
	{
		/// <summary>
		/// The value of the progress offset, in case of retries it is updated accordingly.
		/// </summary>
		int Value { get; set; }

		/// <summary>
		/// Rseets the offset to <c>0</c>.
		/// </summary>
		void Reset();
	}
}
