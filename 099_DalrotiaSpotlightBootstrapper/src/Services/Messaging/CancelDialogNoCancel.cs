// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    /// <summary>
    /// Sent when the cancel dialog closes without cancelling. It resumes paused navigation timers.
    /// </summary>
    public class CancelDialogNoCancel : Message
    {
    }
}
