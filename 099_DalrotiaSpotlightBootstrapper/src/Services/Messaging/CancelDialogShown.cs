// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    /// <summary>
    /// Sent when the cancel dialog opens. It pauses running navigation timers.
    /// </summary>
    public class CancelDialogShown : Message
    {
    }
}
