using System;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    /// <summary>
    /// A single comparison of a column to a value in the SELECT.
    /// </summary>
    public class SelectComparison : SelectWhereBase
    {
        private readonly string column;
        private readonly string op;
        private readonly string variable;

        /// <summary>
        /// create a new comparison.
        /// </summary>
        /// <param name="column">the column to compare - such as tableName.columnName</param>
        /// <param name="op">operator - such as = or LIKE. For 'is null' and 'is not null' pass 'is' or 'is not' here and 'null' as the variable.</param>
        /// <param name="variable">the variable to compare it to - such as 'xyz%' for LIKE</param>
        public SelectComparison(string column, string op, string variable)
        {
            this.column = column;
            if ((op.ToLower() == "is" || op.ToLower() == "is not") && variable.ToLower() == "null")
                this.op = (op + " " + variable).ToLower();
            else
            {
                this.op = op;
                this.variable = variable;
            }
        }

        /// <summary>
        /// Get the colunn to compare.
        /// </summary>
        public string Column { get { return column; } }

        /// <summary>
        /// Gets the operator: ==, is null, etc.
        /// </summary>
        public string Op { get { return op; } }

        /// <summary>
        /// Get the variable to compare it to.
        /// </summary>
        public string Variable { get { return variable; } }

		/// <summary>
		/// Return the select statement for the comparison.
		/// </summary>
		public override string Select
        {
            get { return String.Format("{0} {1} {2}", column, op, variable); }
        }
    }
}
