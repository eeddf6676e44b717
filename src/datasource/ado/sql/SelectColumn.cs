using System;
using System.Text;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    /// <summary>
    /// SELECT col1, SUM(col2) FROM table1 .... e.g. one of the columns in the SELECT
    /// </summary>
    public class SelectColumn : SelectBase
	{

		/// <summary>
		/// Functions that can be applied to a column.
		/// Not all of these are supported on all vendors.
		/// </summary>
		public enum FUNCTION
		{
			/// <summary>
			/// No explicit function, return simple values.
			/// </summary>
            NONE,
            ///<summary>
            /// Average (AVG) of the values
            ///</summary>
            AVG,
            ///<summary>
            /// Count (COUNT) of the values
            ///</summary>
            COUNT,
            ///<summary>
            /// Minimum (MIN) value
            ///</summary>
            MIN,
            ///<summary>
            /// Maximum (MAX) value
            ///</summary>
            MAX,
            ///<summary>
            /// Sum (SUM) of the values
            ///</summary>
            SUM
		}

	    private string table;
	    private string column;
		
		/// <summary>
		/// Create a new object
		/// </summary>
        /// <param name="fullName">name of object (can include database.datasource.tablename.columnname)</param>
        public SelectColumn(string fullName)
		{
			Alias = null;
			BreakOutFullColumnName(out table, out column, fullName);
			Function = FUNCTION.NONE;
		}

        /// <summary>
        /// Gets/sets the column name: e.g part of "table.column".
        /// </summary>
        public string ColumnName { get { return column; } set { column = value; } }

        /// <summary>
        /// Gets/sets the table name: e.g part of "table.column".
        /// </summary>
        public string TableName { get { return table; } set { table = value; } }

        /// <summary>
        /// Gets the full name (including table, datasource, and database)
        /// </summary>
        public string FullName { get { return String.IsNullOrEmpty(table) ? column : (table + "." + column); } }

        /// <summary>
        /// Optional alias for criteria.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Key to use to point at value in report: Alias if not null, otherwise column.
        /// </summary>
        public string AliasOrColumnName { get { return !String.IsNullOrEmpty(Alias) ? Alias : ColumnName; } }

        /// <summary>
        /// function to apply to the data value
        /// </summary>
        public FUNCTION Function { get; set; }
		
		/// <summary>
		/// Return the select statement for the column.
		/// </summary>
		public string Select
		{
			get
			{
				var s = new StringBuilder(FullName);
				switch (Function)
				{
					case FUNCTION.AVG:
						s.Insert(0, "AVG(").Append(')');
						break;

					case FUNCTION.COUNT:
						s.Insert(0, "COUNT(").Append(')');
						break;

					case FUNCTION.MAX:
						s.Insert(0, "MAX(").Append(')');
						break;

					case FUNCTION.MIN:
						s.Insert(0, "MIN(").Append(')');
						break;

					case FUNCTION.SUM:
						s.Insert(0, "SUM(").Append(')');
						break;
				}
				if (string.IsNullOrEmpty(Alias))
					return s.ToString();
				s.Append(" as " + Alias);
				return s.ToString();
			}
		}
	}
}
