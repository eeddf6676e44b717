using System.Windows.Forms;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    /// <summary>
    /// The join columns in the JOIN ON statement of the SELECT.
    /// Note if we are an inner join, srcColumn and destColumn are NOT NULL. Otherwise we are a cross join and they are null.
    /// </summary>
    public class SelectJoin : SelectBase
    {
        private readonly string srcTable;
        private readonly string srcColumn;
        private readonly string destTable;
        private readonly string destColumn;

        /// <summary>
        /// create a new join.
        /// </summary>
        /// <param name="srcFullName">the columns on the left of the equal sign - such as tableName.columnName</param>
        /// <param name="isInnerJoin">true if it is an inner join, false to make it a cross join</param>
        /// <param name="destFullName">the columns on the right of the equal sign - such as tableName.columnName</param>
        internal SelectJoin(string srcFullName, string destFullName, bool isInnerJoin)
        {
            if (isInnerJoin)
            {
                BreakOutFullColumnName(out srcTable, out srcColumn, srcFullName);
                BreakOutFullColumnName(out destTable, out destColumn, destFullName);
            }
            else
            {
                srcTable = StripNameBrackets(srcFullName);
                destTable = StripNameBrackets(destFullName);
                srcColumn = destColumn = null;
            }
        }

        /// <summary>
        /// Gets if we are an inner join. If not, we are a cross join.
        /// </summary>
        public bool isInnerJoin { get { return (srcColumn != null) && (destColumn != null); } }

        /// <summary>
        /// Gets the source table.
        /// </summary>
        public string SourceTable { get { return srcTable; } }

        /// <summary>
        /// Gets the source column. Null if we are a cross join.
        /// </summary>
        public string SourceColumn { get { return srcColumn; } }

        /// <summary>
        /// Gets the full name of the source column.
        /// </summary>
        public string SourceFullName { get { return srcTable + "." + srcColumn; } }

        /// <summary>
        /// Gets the destination table.
        /// </summary>
        public string DestTable { get { return destTable; } }

        /// <summary>
        /// Gets the destination column. Null if we are a cross join.
        /// </summary>
        public string DestColumn { get { return destColumn; } }

        /// <summary>
        /// Gets the full name of the destination column.
        /// </summary>
        public string DestFullName { get { return destTable + "." + destColumn; } }
     }
}
