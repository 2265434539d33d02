namespace Dalrotia.OE.ServiceHost.Deploy
{
    /// <summary>
    /// The outcomes of a deployment.
    /// </summary>
    public enum DeploymentCompletedStates
    {
        Successfull,
        Failed,
        Canceled,
        InvalidDeployMessage,
        Success = Successfull,
        Updated
    }
}
