namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// This interface MUST be implemented by all the commands meant to be workers(call DoWork).  
    /// </summary>
    public interface IDigitalTracesCommand
    {
        /// <summary>
        /// Execute method mainly to start the worker function .
        /// </summary>
        /// <returns>Returns true if the method is successfully completed, false otherwise. </returns>
        bool Execute(int sessionId);
    }
}
