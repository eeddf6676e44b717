/*
 * Groups several query tags under one tree node whose text is always <wr:query/> and whose
 * description and select value are null. The constructor wraps each TagData's Tag, cast to
 * QueryTag, in a QueryTagNode parented to this group, in input order. Children exposes that list.
 */
using System.Collections.Generic;
using System.Xml;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  public class QueryGroupNode : BaseNode
  {
    private readonly IList<BaseNode> children;

    public QueryGroupNode(BaseNode parent, IDataSourceInfo datasource, IEnumerable<DataSourceHandlerBase.TagData> queryTags) : base(parent, datasource, null, null)
    {
      Trap.trap();
      children = new List<BaseNode>();
      // An empty sequence leaves the group childless. A Tag that is not a QueryTag throws
      // InvalidCastException during the cast.
      foreach (DataSourceHandlerBase.TagData datum in queryTags)
      {
        QueryTagNode qtn = new QueryTagNode(this, datasource, (QueryTag)datum.Tag);
        children.Add(qtn);
      }
    }

    #region overrides

    public override string Text
    {
      get { return "<wr:query/>"; }
    }

    public override string Description
    {
      get { return null; }
    }

    public override string Select
    {
      get { return null; }
    }

    public override int ImageIndex
    {
      get { return 17; }
    }

    public override IEnumerable<BaseNode> Children
    {
      get { return children; }
    }

    public override void ToXml(XmlWriter xmlWriter)
    {
      throw new System.NotImplementedException("not needed for tag nodes");
    }
    #endregion // overrides
  }
}
