namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    /// <summary>
	/// Single column such as table1.col1 that is part of a comparison.
	/// </summary>
    public class SelectColumnBase : SelectBase
	{
        private string table;
        private string column;

        /// <summary>
		/// Create a new object.
		/// </summary>
		/// <param name="fullName">full name, [database].[datasource].[table].[column]</param>
        internal SelectColumnBase(string fullName)
		{
			this.Alias = null;
			BreakOutFullColumnName(out table, out column, fullName);
		}

        /// <summary>
        /// Gets/sets the column name: e.g part of "table.column".
        /// </summary>
        public string ColumnName { get { return this.column; } set { this.column = value; } }
		/// <summary>
		/// Gets/sets the table name: e.g part of "table.column".
		/// </summary>
        public string TableName { get { return this.table; } set { this.table = value; } }

		/// <summary>
		/// Gets the full name (including table, datasource, and database)
		/// </summary>
        public string FullName { get { return string.IsNullOrEmpty(this.table) ? this.column : this.table + "." + this.column; } }

        /// <summary>
        /// Optional alias for the column - null if not specified.
        /// </summary>
        public string Alias { get; set; }
	}
}
