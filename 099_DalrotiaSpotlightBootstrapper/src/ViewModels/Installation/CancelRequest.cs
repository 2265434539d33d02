/*
 * Navigation marker asking the big progress view to start cancelling; Instance is the only one.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    internal sealed class CancelRequest
    {
        private CancelRequest()
        {
        }

        public static readonly CancelRequest Instance = new CancelRequest();
    }
}
