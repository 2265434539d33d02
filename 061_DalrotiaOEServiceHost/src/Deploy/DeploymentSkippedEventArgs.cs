/*
 * Event data for a skipped deployment, carrying only the identifier of the affected service.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
  public class DeploymentSkippedEventArgs : System.EventArgs
  {
    public DeploymentSkippedEventArgs(string serviceIdentifier)
    {
      ServiceIdentifier = serviceIdentifier;
    }

    public string ServiceIdentifier { get; set; }
  }
}
