/*
 * Exception raised when a required property is missing from a service model's JSON. Its message
 * includes the formatted JSON from ServiceStack.Text.
 */
using System;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Interface
{
    [Serializable]
    public class ServiceModelValidationException : Exception
    {
        /// <summary>
        /// With propertyName "Name" and a null object, the message is "The required property 'Name'
        /// is missing or empty:", then a newline and "&lt;json object is null&gt;".
        /// </summary>
        public ServiceModelValidationException(string propertyName, JsonObject jsonObject)
            : base(string.Format("The required property '{0}' is missing or empty:{1}{2}",
                  propertyName,
                  Environment.NewLine,
                  jsonObject != null ? jsonObject.SerializeAndFormat() : "<json object is null>"))
        {
        }
    }
}
