/*
 * Delegate types for change callbacks: one for a single item, and one for several items that can
 * set terminate.
 */
using System.Security.Cryptography;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities

{
    public delegate void ChangeSingleItem(object args);
    public delegate void ChangeSeveralItems(object args, ref bool terminate);
}
