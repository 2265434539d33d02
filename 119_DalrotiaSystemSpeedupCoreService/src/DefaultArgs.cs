/*
 * Empty serializable base shared by the argument classes, adding no members to Message.
 */
using System;
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DefaultArgs : Message
    {
    }
}
