using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Starts communication on a pipe; ParentType and ParentObject are plain members, so Type and
    /// object need their own serialization handling.
    /// </summary>
    [Serializable]
    public class CommunicationStartArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the name of the pipe.
        /// </summary>
        /// <value>
        /// The name of the pipe.
        /// </value>
        public string PipeName { get; set; }

        /// <summary>
        /// Gets or sets the type of the parent.
        /// </summary>
        /// <value>
        /// The type of the parent.
        /// </value>
        public Type ParentType { get; set; }

        /// <summary>
        /// Gets or sets the parent object.
        /// </summary>
        public object ParentObject { get; set; }
    }
}
