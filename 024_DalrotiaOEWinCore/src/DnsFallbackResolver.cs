/*
 * Rewrites a URI's host to a fixed fallback address when the host matches one hard-coded name, and
 * returns null otherwise. A shared instance is created on first read and can be replaced.
 */
using System;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.WinCore
{
    public class DnsFallbackResolver : IDnsFallbackResolver
    {
        public Uri Resolve(Uri uri)
        {
            string newHost = Resolve(uri.Host);
            // An empty result from the private lookup means there is no fallback, so the caller
            // gets null, not the original URI.
            if(!string.IsNullOrEmpty(newHost))
            {
                // UriBuilder keeps the scheme, port, path and query, so only the host changes.
                UriBuilder ub = new UriBuilder(uri);
                ub.Host = newHost;
                return ub.Uri;
            }

            return null;
        }

        private string Resolve(string host)
        {
            if(host == "www.vendor.example")
            {
                return "203.0.113.33";
            }
            else
            {
                return string.Empty;
            }
        }

        private static IDnsFallbackResolver instance;
        public static IDnsFallbackResolver Instance
        {
            get 
            {
                // If null is assigned through the setter, the next read creates and stores a fresh
                // resolver.
                IDnsFallbackResolver each = instance ?? new DnsFallbackResolver( );
                return instance = each;
            }
            set
            {
                instance = value;
            }

        }   
    }
}
