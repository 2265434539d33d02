using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Starts a connection over the named pipe given here.
    /// </summary>
    [Serializable]
    public class ConnectionStartArgs : DefaultArgs
    {

        /// <summary>
        /// Gets or sets the name of the name pipe.
        /// </summary>
        /// <value>
        /// The name of the name pipe.
        /// </value>
        public string PipeName { get; set; }
    }
}
