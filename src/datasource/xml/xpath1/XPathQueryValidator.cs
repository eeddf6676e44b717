/*
 * Checks an XPath 1.0 query against a metadata tree. Each attribute name and element name the
 * query uses must equal the text of a node of the matching kind, found through the base class's
 * nodeSearcher. Each name with no match is recorded through AddValidationError. Queries of any
 * other type are returned untouched.
 */
using ElraNo.net.obteren.arrow.datasource.nodes;
using XPathQuery = Obteren.Core.Data.parser.antlr.xpathv1.XPathQuery;

namespace ElraNo.net.obteren.arrow.datasource.xml.xpath1
{
    public class XPathQueryValidator : BaseQueryValidator
    {
        private XPathQuery query;

        public XPathQueryValidator(BaseNode metadataTree) : base(metadataTree)
        {
            
        }

		/// <summary>
		/// Make sure the query is valid for this data.
		/// </summary>
        /// <param name="validateQuery"></param>
		/// <returns>Fixed up query (null if error).</returns>
		public override Obteren.Core.Data.parser.BaseQuery ValidateQuery(Obteren.Core.Data.parser.BaseQuery validateQuery)
		{
            // The query is kept in a field so that both validation passes can read it; a query of
            // another type is returned as given.
            query = validateQuery as XPathQuery;
            if (query == null)
                return validateQuery;

			// Attributes are checked before elements, so their errors are recorded first. The same
			// query object is returned after both passes.
			ValidateAttributes();
            ValidateNodes();

			return query;
		}

        private void ValidateAttributes()
        {
            foreach (var attributeOn in query.Attributes)
            {
                // A match needs the same text and an XmlAttributeNode, so an element that shares
                // the attribute's name does not count; == compares strings exactly and
                // case-sensitively.
                var moona = nodeSearcher.ContainsNode(node => node.Text == attributeOn.Name && node is XmlAttributeNode);
                if (!moona)
                    AddValidationError(attributeOn, query);
            }
        }

        private void ValidateNodes()
        {
            foreach (var nodeOn in query.ElementNodes)
            {
                // Only ElementNode instances whose text equals the element name count as a match.
                var moona = nodeSearcher.ContainsNode(node => node.Text == nodeOn.Name && node is ElementNode);
                if (!moona)
                    AddValidationError(nodeOn, query);
            }
        }
                                                                                        
    }
}
