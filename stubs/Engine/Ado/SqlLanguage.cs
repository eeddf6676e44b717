// Stand-in for the reporting engine's SQL query language, as this library calls it.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obteren.Core.Data.parser.antlr.sql;

namespace Obteren.Core.Data.parser.languages.sql
{
    /// <summary>The SQL query language.</summary>
    public partial class SqlQueryLanguage : IQueryLanguage
    {
        private readonly QueryParser parser = new QueryParser();

        public QueryParser GetParser() => parser;

        private static readonly HashSet<string> keywords = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "select", "distinct", "all", "from", "where", "and", "or", "not", "inner", "left", "right", "outer", "full", "cross", "join", "on",
            "order", "group", "by", "having", "as", "asc", "desc", "is", "null", "like", "in", "between", "limit", "offset", "top", "union",
            "case", "when", "then", "else", "end", "exists", "true", "false"
        };

        /// <summary>
        /// Parse a select into the columns and tables it names (names of functions, aliases, literals and
        /// keywords left out) and run the parser's validators over it.
        /// </summary>
        public SqlQuery Parse(string select)
        {
            var query = new SqlQuery();
            var tokens = Regex.Matches(select ?? "", @"'(?:[^']|'')*'|\$\{[^}]*\}|(?:`[^`]*`|""[^""]*""|\[[^\]]*\]|[A-Za-z_][\w$]*)(?:\.(?:`[^`]*`|""[^""]*""|\[[^\]]*\]|[A-Za-z_][\w$]*|\*))*|\d+(?:\.\d+)?|\S")
                .Cast<Match>().ToList();
            var aliases = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var names = new List<KeyValuePair<Match, bool>>();
            bool inFrom = false, tableNext = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                string text = tokens[i].Value, lower = text.ToLowerInvariant();
                string prev = i > 0 ? tokens[i - 1].Value.ToLowerInvariant() : "";
                if (lower == "from" || lower == "join")
                {
                    inFrom = tableNext = true;
                    continue;
                }
                if (lower == "where" || lower == "on" || lower == "order" || lower == "group" || lower == "having" || lower == "select")
                    inFrom = tableNext = false;
                else if (inFrom && text == ",")
                    tableNext = true;
                bool isName = text[0] == '`' || text[0] == '"' || text[0] == '[' || char.IsLetter(text[0]) || text[0] == '_';
                if (!isName || (keywords.Contains(text) && text.IndexOf('.') == -1) || text.EndsWith("*"))
                    continue;
                if (i + 1 < tokens.Count && tokens[i + 1].Value == "(")
                    continue; // a function
                if (prev == "as" || (inFrom && !tableNext) || (!inFrom && i > 0 && IsNameOrClose(tokens[i - 1].Value) && !keywords.Contains(prev)))
                {
                    aliases.Add(Strip(text));
                    continue;
                }
                names.Add(new KeyValuePair<Match, bool>(tokens[i], inFrom));
                tableNext = false;
            }
            foreach (var name in names)
            {
                string[] parts = name.Key.Value.Split('.').Select(Strip).ToArray();
                if (name.Value)
                    query.AllTables.Add(new SqlQueryElement(string.Join(".", parts), name.Key.Index, name.Key.Index + name.Key.Length));
                else if (!aliases.Contains(parts[parts.Length - 1]) || parts.Length > 1)
                    query.AllColumns.Add(new SqlQueryElement(parts[parts.Length - 1], name.Key.Index, name.Key.Index + name.Key.Length));
            }
            return (SqlQuery)parser.Validate(query);
        }

        private static bool IsNameOrClose(string token) => token == ")" || char.IsLetterOrDigit(token[0]) || token[0] == '`' || token[0] == '"' || token[0] == ']' || token[0] == '_';

        private static string Strip(string name)
        {
            if (name.Length >= 2 && ((name[0] == '`' && name.EndsWith("`")) || (name[0] == '"' && name.EndsWith("\"")) || (name[0] == '[' && name.EndsWith("]"))))
                return name.Substring(1, name.Length - 2);
            return name;
        }
    }
}

namespace Obteren.Core.Data.parser.antlr.sql
{
    /// <summary>A parsed SQL select: the columns and tables it names.</summary>
    public partial class SqlQuery : BaseQuery
    {
        public List<SqlQueryElement> AllColumns { get; } = new List<SqlQueryElement>();

        public List<SqlQueryElement> AllTables { get; } = new List<SqlQueryElement>();
    }

    /// <summary>A column or table named in a SQL select, with its place in the text.</summary>
    public partial class SqlQueryElement
    {
        public SqlQueryElement(string name, int start, int end)
        {
            Name = name;
            Start = start;
            End = end;
        }

        public string Name { get; }

        public int Start { get; }

        public int End { get; }

        public override string ToString() => Name;
    }
}
