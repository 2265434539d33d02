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
        // A deployment that updated an installed app: the one outcome after which the backend's app instance stays.
        Updated,
        Success = Successfull
    }
}
