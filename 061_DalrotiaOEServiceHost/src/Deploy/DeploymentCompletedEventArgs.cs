/*
 * Event data for a finished deployment, carrying the service identifier and completed state; both
 * properties stay settable after construction.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
  public class DeploymentCompletedEventArgs : System.EventArgs
  {
    public DeploymentCompletedEventArgs(DeploymentCompletedStates completedState, string serviceIdentifier)
    {
      CompletedState = completedState;
      ServiceIdentifier = serviceIdentifier;
    }

    public DeploymentCompletedStates CompletedState { get; set; }

    public string ServiceIdentifier { get; set; }
  }
}
