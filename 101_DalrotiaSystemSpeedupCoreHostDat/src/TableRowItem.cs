/*
 * Holds one table row as string values keyed by the ToString of any key object, typically a column
 * enum member. The indexer converts values on write through TableHelper, so a DateTime becomes UTC
 * text and a bool becomes 1 or 0. Reads return the stored string, or null for an absent column.
 */
using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class TableRowItem
    {
        /// <summary>
        /// The capacity of 20 only presizes the dictionary; a row may hold more columns.
        /// </summary>
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>(20);

        public bool ContainsKey(object property)
        {
            return Data.ContainsKey(property.ToString());
        }

        public object this[object property]
        {
            get
            {
                if (Data.ContainsKey(property.ToString()))
                    return Data[property.ToString()];

                return null;
            }
            set
            {
                // Adding and overwriting both go through Convert, so null is stored as an empty
                // string rather than null.
                if (Data.ContainsKey(property.ToString()))
                    Data[property.ToString()] = Convert(value);
                else
                    Data.Add(property.ToString(), Convert(value));
            }
        }

        private string Convert(object value)
        {
            if (value == null)
                return "";

            var type = value.GetType();

            if (type == typeof(DateTime))
                return TableHelper.FromDateTime((DateTime)value);

            if (type == typeof(bool))
                return TableHelper.FromBool((bool)value);

            if (type == typeof(int) || type == typeof(string) || type == typeof(long) || type == typeof(decimal))
                return value.ToString();

            // Any other type, such as a double or an enum, throws here; an enum must be cast to
            // int before it is assigned.
            throw new Exception("Unsupported value format");
        }

        public void Clear()
        {
            Data.Clear();
        }
    }
}
