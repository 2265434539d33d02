/*
 * Reads and changes license data through a COM license object created from a class id. The string
 * getters return an empty string in place of null or whitespace-only values, and Activate and
 * Update clean their arguments the same way before calling the COM object. Product reports the
 * free product whenever the license is not currently usable.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using SpeedupInterface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class LicenseBackend : ILicenseBackend
	{
		private readonly ILicense2 _license = (License2)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B5F0939E-E9C3-4211-854E-E03220D0D650")));

		public bool Available()
		{
			// Only a value of exactly 1 counts as available.
			return (_license.Available == 1);
		}

		public string Code()
		{
			string code = _license.Code;
			if (!string.IsNullOrWhiteSpace(code)) return code;
			return string.Empty;
		}

		public string Email()
		{
			string email = _license.Email;
			if (!string.IsNullOrWhiteSpace(email)) return email;
			return string.Empty;
		}

		public string Serial()
		{
			string serial = _license.Serial;
			if (!string.IsNullOrWhiteSpace(serial)) return serial;
			return string.Empty;
		}

		public License2Product Product()
		{
			License2Product product = _license.Product;
			// A paid product is reported as lpFree when the license is not available or its
			// expiration timestamp is not later than the current Unix time. For example, an
			// expiration of 0 always gives lpFree.
			if (product != License2Product.lpFree)
			{
				if ((!Available() || Expiration() <= TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now)))
				{
					product = License2Product.lpFree;
				}
			}

			return product;
		}

		public long Expiration()
		{
			return _license.Expiration;
		}

		public string LastError()
		{
			string lastError = _license.LastError;
			if (!string.IsNullOrWhiteSpace(lastError)) return lastError;
			return string.Empty;
		}

		public string LastReferer()
		{
			string lastReferer = _license.LastReferer;
			if (!string.IsNullOrWhiteSpace(lastReferer))
				return lastReferer;
			return string.Empty;
		}

		public int Activate(string email, string code)
		{
			if (string.IsNullOrWhiteSpace(email)) email = string.Empty;
			if (string.IsNullOrWhiteSpace(code)) code = string.Empty;
			return _license.Activate(email, code);
		}

		public int Remove()
		{
			return _license.Remove();
		}

		public int Update(string serial)
		{
			if (string.IsNullOrWhiteSpace(serial)) serial = string.Empty;
			return _license.Update(serial);
		}

		public int Validate()
		{
			return _license.Validate();
		}
	}
}
