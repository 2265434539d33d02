/*
 * Carries a pipe name together with a parent type and a parent object for starting communication.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CommunicationStartArgs : DefaultArgs
    {
        public string PipeName { get; set; }
        /// <summary>
        /// Type and Object are typed loosely, so any parent instance can be passed in.
        /// </summary>
        public Type ParentType { get; set; }
        public Object ParentObject { get; set; }
    }
}
