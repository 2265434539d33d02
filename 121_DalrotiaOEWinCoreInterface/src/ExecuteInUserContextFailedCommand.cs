/*
 * Carries an error text for a failed command as a settable string.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class ExecuteInUserContextFailedCommand
    {
        public string Error { get; set; }
    }
}
