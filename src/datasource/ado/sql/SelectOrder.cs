namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
	/// <summary>
	/// Order clause order for the results rows.
	/// </summary>
	public class SelectOrder : SelectBase
	{
		/// <summary>
		/// Create a new order clause.
		/// </summary>
		/// <param name="column">column to order by - [database].[datasource].[table].[column]</param>
		/// <param name="ascending">true if ascending, else false for descending</param>
		public SelectOrder(string column, bool ascending)
		{
			Column = column;
			Ascending = ascending;
		}

        /// <summary>
        /// Gets/sets the column name to sort the results by.
        /// </summary>
        public string Column { get; set; }

		/// <summary>
		/// true if results are to be sorted ascending, else false.
		/// </summary>
		public bool Ascending { get; set; }

		/// <summary>
		/// Return the select statement for ordering.
		/// </summary>
		public string Select
		{
			get
			{
				if (Ascending)
					return Column;
				return Column + " DESC";
			}
		}
	}
}
