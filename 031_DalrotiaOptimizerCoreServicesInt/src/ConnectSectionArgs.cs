/*
 * Wraps a single ConnectSection value for a connect request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ConnectSectionArgs : DefaultArgs
    {
        public ConnectSection Section { get; set; }
    }
}
