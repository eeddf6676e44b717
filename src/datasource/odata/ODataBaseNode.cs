/*
 * Abstract base for OData nodes in a browser tree. Subclasses fill the protected text and
 * description fields, which are returned by the Text and Description overrides. It gives default
 * select strings that subclasses can override. It also walks up the parent chain to find the
 * nearest enclosing entity set or service node.
 */
using ElraNo.net.obteren.arrow.datasource;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;
using net.obteren.xmlreport;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.nodes;


namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public abstract class ODataBaseNode : BaseNode
    {

       
         /// <summary>
         /// Returned as-is by Text; stays null unless a subclass sets it.
         /// </summary>
         protected string text;

         protected string description;

        protected ODataBaseNode(BaseNode parent, IDataSourceInfo datasource)
         : base(parent, datasource)
        {

         
        }

        protected ODataBaseNode (BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) :base(parent, datasource, tag,  metaData) {}

        protected ODataBaseNode (BaseNode src) : base(src) {}

        protected ODataBaseNode(BaseNode parent, BaseNode src) : base(parent, (BaseNode) src)
        {
        }

        public virtual string SelectProperty
        {
            // Empty string unless a subclass overrides it.
            get { return ""; }
        }

        public virtual string SelectBase
        {
            // Uses the inherited Select value unless overridden.
            get { return Select; }
        }

        public override string Text
        {
            get
            {
                return text;
            }
        }

        public override string Description
        {
            get
            {
                return description;
            }
        }

        public ODataEntitySetNodeBase AncestorEntitySet
        {
            get
            {
                // Starts at Parent rather than this node, so an entity-set node returns its
                // nearest enclosing entity set; gives null once the root is passed without a
                // match.
                for (BaseNode node = Parent; node != null; node = node.Parent)
                {
                    if (node is ODataEntitySetNodeBase)
                        return (ODataEntitySetNodeBase)node;
                }
                return null;
            }
        }

        public ODataServiceNode AncestorService
        {
            get
            {
                // Same upward walk as AncestorEntitySet, stopping at the first service node.
                for (BaseNode node = Parent; node != null; node = node.Parent)
                {
                    if (node is ODataServiceNode)
                        return (ODataServiceNode)node;
                }
                return null;
            }
        }
    }

}
