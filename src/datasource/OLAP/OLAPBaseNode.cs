/*
 * Abstract base for OLAP tree nodes that adds text and description fields to BaseNode. Its four
 * constructors only forward to the matching BaseNode constructors: one for a new child, one for a
 * node built from a tag with metadata, and two for copies.
 */
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.OLAP
{
    public abstract class OLAPBaseNode : BaseNode
    {
        #region Fields
        
        protected string text;
        protected string description;

        #endregion

        #region Contructors

        public OLAPBaseNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
        }

        public OLAPBaseNode(BaseNode parent, IDataSourceInfo datasource, global::net.obteren.tags.BaseTag tag, ObterenInterfaces.net.obteren.datasource.MetaDataElement metaData) : base(parent, datasource, tag, metaData)
        {
        }

        public OLAPBaseNode(BaseNode src) : base(src)
        {
        }

        public OLAPBaseNode(BaseNode parent, BaseNode src) : base(parent, src)
        {
        }
        #endregion
    }
}
