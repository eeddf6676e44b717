using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// Helpers shared by the data source types.
    /// </summary>
    public static class DataSourceUtils
    {
        /// <summary>The query language of a select.</summary>
        public enum SELECT_TYPE { SQL, XML, JSON, ODATA, MONGODB, SFDATA }

        /// <summary>How a select reaches its data.</summary>
        public enum QUERY_MODE
        {
            /// <summary>No select.</summary>
            EMPTY,
            /// <summary>A full query, or a path from the root of the data.</summary>
            ABSOLUTE,
            /// <summary>A path relative to the enclosing forEach/query node.</summary>
            RELATIVE
        }

        /// <summary>
        /// Whether the select of a tag is empty, absolute or relative to the node it is evaluated in.
        /// </summary>
        public static QUERY_MODE GetQueryMode(SELECT_TYPE type, string query, BaseTag tag)
        {
            if (string.IsNullOrEmpty(query) || query.Trim().Length == 0)
                return QUERY_MODE.EMPTY;
            string select = query.Trim();
            switch (type)
            {
                case SELECT_TYPE.XML:
                    return select.StartsWith("/") || select.StartsWith("${") ? QUERY_MODE.ABSOLUTE : QUERY_MODE.RELATIVE;
                case SELECT_TYPE.JSON:
                    return select.StartsWith("$") ? QUERY_MODE.ABSOLUTE : QUERY_MODE.RELATIVE;
                default:
                    return QUERY_MODE.ABSOLUTE;
            }
        }
    }
}
