/*
 * Response adding no fields to DefaultResponse; only its type differs.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DriverQueryResponse : DefaultResponse
    {
    }
}
