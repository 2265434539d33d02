/*
 * Base for JSON:API response documents: it maps the shared "meta" and "errors" members and joins
 * the errors into one readable message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    public abstract partial class Document {
        [DataMember(Name = "meta")]
        public Dalrotia.Acp.Common.JsonObjectWrapper Meta { get; set; }

        [DataMember(Name = "errors")]
        public List<Error> Errors { get; set; }

        public bool IsError() {
            // Any "errors" member present, even an empty list, marks the document as an error.
            return Errors != null;
        }

        public string GetErrorMessage() {
            if (!IsError()) {
                return string.Empty;
            }
            string errorMessage = string.Empty;
            foreach (Error error in Errors) {
                // A line break goes in only before the second and later entries. Example: errors
                // (t1,d1) and (t2,d2) give "t1: d1\r\nt2: d2".
                errorMessage = errorMessage == string.Empty ? errorMessage : string.Format("{0}\r\n", errorMessage);
                errorMessage = string.Format("{0}{1}: {2}", errorMessage, error.Title, error.Detail);
            }
            return errorMessage;
        }
    }
}
