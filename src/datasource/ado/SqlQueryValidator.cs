/*
 * Checks a parsed SQL query against the metadata tree. Each column name in the query must equal
 * the Text of some ColumnNode, and each table name the Text of some TableNode; every name without
 * a match is recorded through AddValidationError. Queries that are not a SqlQuery are returned
 * untouched.
 */
using Obteren.Core.Data.parser.antlr.sql;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class SqlQueryValidator : BaseQueryValidator
    {
        /// <summary>
        /// Set by ValidateQuery before the two helpers run. The helpers read it from here instead
        /// of taking it as a parameter.
        /// </summary>
        private SqlQuery query; 

        public SqlQueryValidator(BaseNode metadataTree) : base(metadataTree)
        {
        }

        public override Obteren.Core.Data.parser.BaseQuery ValidateQuery(Obteren.Core.Data.parser.BaseQuery validateQuery)
        {
            query = validateQuery as SqlQuery;
            if (query == null)
                return validateQuery;

            // Columns are checked before tables. The query is returned whether or not errors were
            // recorded.
            ValidateColumns();
            ValidateTables();

            return query;
            
        }

        private void  ValidateColumns()
        {
            foreach (var columnOn in query.AllColumns)
            {
                // The match is on name alone, using ordinal, case-sensitive string equality, with
                // no check that the column belongs to one of the query's tables.
                bool contains = nodeSearcher.ContainsNode(node => node.Text == columnOn.Name && node is ColumnNode);
                if (!contains)
                {
                    AddValidationError(columnOn, query);
                }
            }
        }


        private void ValidateTables()
        {
            foreach (var tableOn in query.AllTables)
            {
                bool contains = nodeSearcher.ContainsNode(node => node.Text == tableOn.Name && node is TableNode);
                if (!contains)
                    AddValidationError(tableOn, query);
            }
        }
    }
}
