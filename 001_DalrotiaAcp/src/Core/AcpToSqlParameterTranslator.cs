using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrotia.Acp
{
    /// <summary>Maps one filter property of an ACP request to a column and the kind of its values.</summary>
    public class AcpToSqlParameterTranslator
    {
        public enum SqlDataType
        {
            Number,
            DateTimeAsDouble
        }

        public AcpToSqlParameterTranslator(string acpName, string sqlName, SqlDataType dataType)
        {
            AcpName = acpName;
            SqlName = sqlName;
            DataType = dataType;
        }

        public string AcpName { get; private set; }

        public string SqlName { get; private set; }

        public SqlDataType DataType { get; private set; }

        /// <summary>
        /// The value as an SQL number literal, or null when it is not one: a Number must parse as a
        /// number; a DateTimeAsDouble is a number of Unix seconds or a date (UTC unless it says otherwise).
        /// </summary>
        public string ToSqlLiteral(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString("R", CultureInfo.InvariantCulture);
            }

            DateTime date;
            if (DataType == SqlDataType.DateTimeAsDouble
                && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
            {
                return (date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString("R", CultureInfo.InvariantCulture);
            }

            return null;
        }
    }

    /// <summary>
    /// Turns the filter terms of an ACP request into an SQL WHERE predicate and LIMIT clause. Only
    /// the properties of the given translators are used, and only values that read as numbers are
    /// written (as number literals), so no text of the request reaches the SQL; "page[size]" and
    /// "page[number]" (from 1) give the LIMIT.
    /// </summary>
    public class AcpRequestParameterToSqlTranslator
    {
        private static readonly Dictionary<AcpRequestParameter.OperatorType, string> Operators = new Dictionary<AcpRequestParameter.OperatorType, string>
        {
            { AcpRequestParameter.OperatorType.Equal, "=" },
            { AcpRequestParameter.OperatorType.NotEqual, "<>" },
            { AcpRequestParameter.OperatorType.GreaterThan, ">" },
            { AcpRequestParameter.OperatorType.GreaterThanOrEqual, ">=" },
            { AcpRequestParameter.OperatorType.LessThan, "<" },
            { AcpRequestParameter.OperatorType.LessThanOrEqual, "<=" }
        };

        public AcpRequestParameterToSqlTranslator(IEnumerable<AcpRequestParameter> parameters, IEnumerable<AcpToSqlParameterTranslator> translators)
        {
            var terms = (parameters ?? Enumerable.Empty<AcpRequestParameter>()).ToList();
            var known = (translators ?? Enumerable.Empty<AcpToSqlParameterTranslator>()).ToList();
            var predicates = new List<string>();
            foreach (var term in terms)
            {
                var translator = known.FirstOrDefault(t => string.Equals(t.AcpName, term.Property, StringComparison.OrdinalIgnoreCase));
                var literal = translator?.ToSqlLiteral(term.Value);
                if (literal != null)
                {
                    predicates.Add(translator.SqlName + " " + Operators[term.Operator] + " " + literal);
                }
            }

            WherePredicate = string.Join(" AND ", predicates);

            int size, number;
            LimitPredicate = TryGetPositive(terms, "page[size]", out size)
                ? size + (TryGetPositive(terms, "page[number]", out number) && number > 1 ? " OFFSET " + ((long)(number - 1) * size) : string.Empty)
                : string.Empty;
        }

        public string WherePredicate { get; private set; }

        public string LimitPredicate { get; private set; }

        private static bool TryGetPositive(IEnumerable<AcpRequestParameter> terms, string name, out int value)
        {
            value = 0;
            var term = terms.FirstOrDefault(t => string.Equals(t.Property, name, StringComparison.OrdinalIgnoreCase));
            return term != null && int.TryParse(term.Value, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value > 0;
        }
    }
}
