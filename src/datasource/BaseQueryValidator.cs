using Obteren.Core.Data.parser;
using Obteren.Core.Data.src.parser.validator;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// Checks the names in a parsed query against the data source's metadata tree.
    /// </summary>
    public abstract class BaseQueryValidator : IQueryValidator
    {
        /// <summary>Searches the metadata tree the query is checked against.</summary>
        protected readonly NodeTreeSearcher nodeSearcher;

        protected BaseQueryValidator(BaseNode metadataTree)
        {
            nodeSearcher = new NodeTreeSearcher(metadataTree);
        }

        /// <summary>
        /// Make sure the query is valid for this data.
        /// </summary>
        /// <returns>Fixed up query (null if error).</returns>
        public abstract BaseQuery ValidateQuery(BaseQuery validateQuery);

        /// <summary>
        /// Mark an element of the query (column, table, node, attribute) as not found in the data.
        /// </summary>
        protected void AddValidationError(object element, BaseQuery query)
        {
            query.ValidationErrors.Add(element);
        }
    }
}
