/*
 * Serializable categories of applications: regular apps, Windows updates, store apps, telemetry
 * apps and system components, plus an All value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public enum ApplicationType
    {
        Application,
        WindowsUpdate,
        WindowsStoreApp,
        STOREAPP = WindowsStoreApp, // the name the client proxy (127) uses
        TelemetryApp,
        SystemComponent,
        All
    }
}
