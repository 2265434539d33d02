/*
 * Implements the download cache interface with no storage: adding and invalidating do nothing, and
 * every lookup returns null.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using Dalrotia.FileDownloader;

namespace Dalrotia.Connect.Installer.Deployment.App
{
	public class SomeDownloadCache: IDownloadCache
	{
		public void Add(Uri uri, string path, WebHeaderCollection headers)
		{
		}

		public string Get(Uri uri, WebHeaderCollection headers)
		{
			return null;
		}

		public void Invalidate(Uri uri)
		{
		}
	}
}
