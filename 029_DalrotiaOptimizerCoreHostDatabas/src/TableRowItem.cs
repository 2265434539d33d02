/*
 * Holds one table row as strings keyed by column name, converting values as they are set.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class TableRowItem
    {
        /// <summary>
        /// A column that was set to null is still present and holds an empty string.
        /// </summary>
        public bool ContainsKey(object property)
        {
            return Data.ContainsKey(property.ToString());
        }

        /// <summary>
        /// Keys are property.ToString(), so an enum column maps to its member name. Get returns the
        /// stored string, not the original type, or null for an unset column. Example:
        /// row[CleanerFileItemsColumn.FileSize] = 1024L stores "1024" under "FileSize".
        /// </summary>
        public object this[object property]
        {
            get
            {
                if (Data.ContainsKey(property.ToString()))
                {
                    return Data[property.ToString()];
                }
                return null;
            }
            set
            {
                if (Data.ContainsKey(property.ToString()))
                {
                    Data[property.ToString()] = Convert(value);
                }
                else
                {
                    Data.Add(property.ToString(), Convert(value));
                }
            }
        }

        /// <summary>
        /// Accepts only null, DateTime, bool, int, string, long and decimal; any other type, a
        /// boxed enum included, throws. A decimal is formatted by ToString with the current
        /// culture.
        /// </summary>
        private string Convert(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (value is DateTime)
            {
                return TableHelper.FromDateTime((DateTime)value);
            }
            if (value is bool)
            {
                return TableHelper.FromBool((bool)value);
            }
            if (value is int || value is string || value is long || value is decimal)
            {
                return value.ToString();
            }
            throw new Exception("Unsupported value format");
        }

        public void Clear()
        {
            Data.Clear();
        }

        /// <summary>
        /// The 20 is only an initial capacity, not a limit.
        /// </summary>
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>(20);
    }
}
