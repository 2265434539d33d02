/*
 * Holds one row as column-name-to-text pairs. The indexer keys by property.ToString(), so an enum
 * member and its name reach the same entry. Values are converted to text on set.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TableRowItem
	{
		public Dictionary<string, string> Data = new Dictionary<string, string>(20);

		public object this[object property]
		{
			get
			{
				if (Data.ContainsKey(property.ToString()))
					return Data[property.ToString()];

				return null;
			}
			set {
				 if(Data.ContainsKey(property.ToString()))
					Data[property.ToString()] = Convert(value);
				 else
					 Data.Add(property.ToString(), Convert(value));
			}
		}

		private string Convert(object value)
		{
			// Null is stored as the empty string; types other than DateTime, bool, int, string,
			// long and decimal, such as double, throw.
			if (value == null)
				return "";

			if(value is DateTime)
				return TableHelper.FromDateTime((DateTime)value);
			else if (value is bool)
				return TableHelper.FromBool((bool)value);
			else if(value is int || value is string || value is long || value is decimal)
				return value.ToString();
			else
				throw new Exception("Unsupported value format");
		}

		public void Clear()
		{
			Data.Clear();
		}
	}
}
