/*
 * Contract that returns the ServiceModelDictionary and raises manifest-updated and
 * validation-error events.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IManifestReader
    {
        event EventHandler<ManifestUpdatedEventArgs> ManifestUpdated;

        event EventHandler ManifestValidationError;

        ServiceModelDictionary GetServiceModelDictionary();
    }
}
