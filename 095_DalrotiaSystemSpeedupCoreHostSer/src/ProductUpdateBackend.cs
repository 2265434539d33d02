/*
 * Implements the product update backend on top of Updater: Check forwards its result, and Install
 * passes true only for 1 and maps the outcome to 0 for success or -1 for failure.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class ProductUpdateBackend : IProductUpdateBackend
	{
		public int Check()
		{
			return Updater.NewAvailable();
		}

		public int Download(string tempdir)
		{
			// not used
			return 0;
		}

		public int Install(int verysilent)
		{
			if (!Updater.DownloadInstall(verysilent == 1))
				return -1;

			return 0;
		}

		public string UpdateFile()
		{
			throw new NotSupportedException();
		}
	}
}
