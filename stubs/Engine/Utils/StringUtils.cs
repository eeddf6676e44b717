// Stand-in for the reporting engine's string utilities, as this library calls them.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace net.obteren.util
{
    /// <summary>
    /// Reads and edits "key=value;..." connection strings. Keys match case-insensitively; the other
    /// properties are kept as written. A value holding a ';' is written in double quotes.
    /// </summary>
    public static partial class StringUtils
    {
        /// <summary>The value of the property, or null if the connection string does not have it.</summary>
        public static string getConnectionStringProperty(string connectionString, string name)
        {
            foreach (var part in SplitProperties(connectionString))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return Unquote(part.Substring(eq + 1).Trim());
            }
            return null;
        }

        /// <summary>The connection string with the property set to value (a null value removes it).</summary>
        public static string updateConnectionStringProperty(string connectionString, string name, string value)
        {
            var parts = new List<string>();
            bool found = false;
            foreach (var part in SplitProperties(connectionString))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    if (value != null && !found)
                        parts.Add(part.Substring(0, eq) + "=" + Quote(value));
                    found = true;
                }
                else if (part.Trim().Length > 0)
                    parts.Add(part);
            }
            if (!found && value != null)
                parts.Add(name + "=" + Quote(value));
            return string.Join(";", parts);
        }

        public static string removeConnectionStringProperty(string connectionString, string name)
        {
            return updateConnectionStringProperty(connectionString, name, null);
        }

        /// <summary>The "key=value" parts, split at each ';' that is not inside quotes.</summary>
        private static IEnumerable<string> SplitProperties(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                yield break;
            var sb = new StringBuilder();
            char quote = '\0';
            int state = 0;      // 0 in the key, 1 after the '=', 2 in the value
            foreach (char ch in connectionString)
            {
                if (quote != '\0')
                {
                    if (ch == quote)
                        quote = '\0';
                }
                else if (ch == ';')
                {
                    yield return sb.ToString();
                    sb.Clear();
                    state = 0;
                    continue;
                }
                else if (state == 0 && ch == '=')
                    state = 1;
                else if (state == 1 && !char.IsWhiteSpace(ch))
                {
                    state = 2;
                    if (ch == '"' || ch == '\'')
                        quote = ch;
                }
                sb.Append(ch);
            }
            if (sb.Length > 0)
                yield return sb.ToString();
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value;
        }

        private static string Quote(string value)
        {
            return value.IndexOf(';') >= 0 || value.StartsWith("\"") || value.StartsWith("'") ? "\"" + value + "\"" : value;
        }
    }
}

namespace Kailua.net.obteren.utils
{
    public static partial class StringUtils
    {
        public static string getConnectionStringProperty(string connectionString, string name) =>
            global::net.obteren.util.StringUtils.getConnectionStringProperty(connectionString, name);

        public static string updateConnectionStringProperty(string connectionString, string name, string value) =>
            global::net.obteren.util.StringUtils.updateConnectionStringProperty(connectionString, name, value);

        public static string removeConnectionStringProperty(string connectionString, string name) =>
            global::net.obteren.util.StringUtils.removeConnectionStringProperty(connectionString, name);

        /// <summary>
        /// Turns an Excel wildcard pattern (* any text, ? one character, ~ escapes the next one) into an
        /// unanchored regular expression. With escape set, all other characters match literally.
        /// </summary>
        public static string ConvertExcelWildToRegExp(string pattern, bool escape)
        {
            return ConvertExcelWild(pattern, ".*", ".", ch => escape ? Regex.Escape(ch.ToString()) : ch.ToString());
        }

        /// <summary>
        /// Turns an Excel wildcard pattern into a SQL LIKE pattern (* to %, ? to _). With escape set,
        /// a literal % or _ (and the backslash) is escaped with a backslash.
        /// </summary>
        public static string ConvertExcelWildToSqlSelect(string pattern, bool escape)
        {
            return ConvertExcelWild(pattern, "%", "_", ch => escape && (ch == '%' || ch == '_' || ch == '\\') ? "\\" + ch : ch.ToString());
        }

        private static string ConvertExcelWild(string pattern, string any, string one, System.Func<char, string> literal)
        {
            if (pattern == null)
                return null;
            var sb = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch = pattern[i];
                if (ch == '~' && i + 1 < pattern.Length)
                    sb.Append(literal(pattern[++i]));
                else if (ch == '*')
                    sb.Append(any);
                else if (ch == '?')
                    sb.Append(one);
                else
                    sb.Append(literal(ch));
            }
            return sb.ToString();
        }
    }
}
