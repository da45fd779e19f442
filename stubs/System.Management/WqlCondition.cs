// Stand-in for Windows WMI (see System.Management.csproj): the WHERE clause of a WQL SELECT.
// Supports property = <> != < > <= >= literal (string, number, TRUE/FALSE), IS [NOT] NULL, NOT, AND, OR and
// parentheses; strings compare without regard to case, as in WQL.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Management
{
    internal class WqlCondition
    {
        private readonly List<string> tokens = new List<string>();
        private int position;
        private ManagementBaseObject current;

        public WqlCondition(string text)
        {
            for (var i = 0; i < text.Length;)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    // A string token keeps its opening quote as a marker; backslash escapes the next character.
                    var value = new StringBuilder("'");
                    for (i++; i < text.Length && text[i] != c; i++)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length) { i++; }
                        value.Append(text[i]);
                    }
                    i++;
                    tokens.Add(value.ToString());
                }
                else if ("<>!=".IndexOf(c) >= 0)
                {
                    var length = i + 1 < text.Length && "<>=".IndexOf(text[i + 1]) >= 0 && c != '=' ? 2 : 1;
                    tokens.Add(text.Substring(i, length));
                    i += length;
                }
                else if (c == '(' || c == ')') { tokens.Add(c.ToString()); i++; }
                else
                {
                    var start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == '-')) { i++; }
                    if (i == start) { throw new ManagementException("Invalid query"); }
                    tokens.Add(text.Substring(start, i - start));
                }
            }
        }

        public bool Matches(ManagementBaseObject candidate)
        {
            current = candidate;
            position = 0;
            var result = Or();
            if (position != tokens.Count) { throw new ManagementException("Invalid query"); }
            return result;
        }

        private string Peek => position < tokens.Count ? tokens[position] : null;

        private bool Accept(string keyword)
        {
            if (!string.Equals(Peek, keyword, StringComparison.OrdinalIgnoreCase)) { return false; }
            position++;
            return true;
        }

        private string Next()
        {
            if (position >= tokens.Count) { throw new ManagementException("Invalid query"); }
            return tokens[position++];
        }

        private bool Or()
        {
            var result = And();
            while (Accept("OR")) { result = And() | result; }
            return result;
        }

        private bool And()
        {
            var result = Not();
            while (Accept("AND")) { result = Not() & result; }
            return result;
        }

        private bool Not()
        {
            if (Accept("NOT")) { return !Not(); }
            if (Accept("("))
            {
                var result = Or();
                if (!Accept(")")) { throw new ManagementException("Invalid query"); }
                return result;
            }
            var value = current.GetPropertyValue(Next());
            if (Accept("IS"))
            {
                var negate = Accept("NOT");
                if (!Accept("NULL")) { throw new ManagementException("Invalid query"); }
                return (value == null) != negate;
            }
            var op = Next();
            var literal = Next();
            if (value == null) { return false; }

            int comparison;
            if (literal.StartsWith("'")) { comparison = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal.Substring(1), StringComparison.OrdinalIgnoreCase); }
            else if (literal.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || literal.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) { comparison = Convert.ToBoolean(value).CompareTo(bool.Parse(literal)); }
            else { comparison = Convert.ToDecimal(value, CultureInfo.InvariantCulture).CompareTo(decimal.Parse(literal, CultureInfo.InvariantCulture)); }

            // LIKE and other operators not listed in the header end here in "Invalid query",
            // though WQL accepts LIKE. A property whose value is null gives false before the
            // operator is checked, so the query is not rejected then.
            switch (op)
            {
                case "=": return comparison == 0;
                case "<>":
                case "!=": return comparison != 0;
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                case "<=": return comparison <= 0;
                case ">=": return comparison >= 0;
                default: throw new ManagementException("Invalid query");
            }
        }
    }
}
