/*
 * Adds no members to Message. It serves as the shared base for most of the request argument types.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DefaultArgs : Message
    {
    }
}
