/*
 * Holds the text of the last recorded unauthorized error, or an empty string when there is none. A
 * null message or one that is not a response leaves it unchanged.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof (IUnauthorizedErrorStorage))]
    public class UnauthorizedErrorStorage : IUnauthorizedErrorStorage
    {
        public void SetError(Message message)
        {
            if (message == null)
                return;

            if (!message.IsResponse())
                return;

            // Parsing and error extraction run inside Catch.All. If the extracted text is null,
            // the string overload stores an empty string instead.
            Catch.All(() =>
            {
                var errors = new CollectionResponse<Error>(message);
                SetError(errors?.Payload?.GetErrorMessage());
            });
        }

        public void SetError(string message)
        {
            LastError = message ?? string.Empty;
        }

        public void Clear()
        {
            LastError = string.Empty;
        }

        public string LastError { get; private set; } = string.Empty;
    }
}
