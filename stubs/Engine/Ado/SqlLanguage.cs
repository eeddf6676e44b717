// Stand-in for the reporting engine's SQL query language, as this library calls it.
using System.Collections.Generic;

namespace Obteren.Core.Data.parser.languages.sql
{
    /// <summary>The SQL query language.</summary>
    public partial class SqlQueryLanguage : IQueryLanguage
    {
        private readonly QueryParser parser = new QueryParser();

        public QueryParser GetParser() => parser;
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
    }
}
