namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Behavior when a requested node does not exist
    /// </summary>
    public enum NodeNotFoundBehavior
    {
        /// <summary>
        /// The node gets created
        /// </summary>
        CreateNode = 0,

        /// <summary>
        /// A node not found exception is thrown
        /// </summary>
        ThrowNodeNotFoundException = 1,

        /// <summary>
        /// Null is returned
        /// </summary>
        ReturnNull = 2,

        /// <summary>
        /// Null is returned (the name the service host, 061, uses)
        /// </summary>
        StopExecution = ReturnNull
    }
}
