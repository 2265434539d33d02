/*
 * Extension methods that read the ETag and Last-Modified headers from a WebHeaderCollection.
 */
using System;
using System.Net;

namespace Dalrotia.OE.WinCore.Utility
{
    public static class WebHeaderCollectionExtension
    {
        public static string GetEtag(this WebHeaderCollection webHeaderCollection)
        {
            // The lookup ignores header name case, so "etag" matches "ETag", and an absent header
            // returns null.
            return webHeaderCollection["etag"];
        }

        public static DateTime GetDateLastModified(this WebHeaderCollection webHeaderCollection, DateTime defaultValue)
        {
            DateTime lastModified;
            // A missing header gives null, which TryParse rejects, so both an absent and an
            // unparsable date return defaultValue.
            if (DateTime.TryParse(webHeaderCollection["Last-Modified"], out lastModified))
            {
                return lastModified;
            }
            return defaultValue;
        }
    }
}
