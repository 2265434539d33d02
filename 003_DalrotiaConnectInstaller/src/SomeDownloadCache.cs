using System;
using System.Net;
using Dalrotia.FileDownloader;


namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// Caches nothing. Get always returns null, so every request downloads the file again.
	/// </summary>
	public class SomeDownloadCache : IDownloadCache
	{
		public SomeDownloadCache()
		{
		}

		/// <summary>
		/// Adds the specified URI.
		/// </summary>
		/// <param name="uri">URI.</param>
		/// <param name="path">Path.</param>
		public void Add(Uri uri, string path, WebHeaderCollection headers)
		{
		}

		/// <summary>
		/// Gets the specified URI.
		/// </summary>
		/// <returns>The specified URI file path.</returns>
		/// <param name="uri">URI.</param>
		public string Get(Uri uri, WebHeaderCollection headers)
		{
			return null;
		}

		/// <summary>
		/// Invalidate the specified uri.
		/// </summary>
		/// <param name="uri">URI.</param>
		public void Invalidate(Uri uri)
		{
		}
	}
}
