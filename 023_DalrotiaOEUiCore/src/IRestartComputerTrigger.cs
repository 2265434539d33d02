/*
 * Starts a computer restart, given a restart question string to use.
 */
namespace Dalrotia.OE.UiCore
{
	public interface IRestartComputerTrigger
	{
		void InitiateRestart(string restartComputerQuestion);
	}
}
