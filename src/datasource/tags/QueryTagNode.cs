/*
 * Tree node for one query tag. Select returns the tag's var attribute as ${var}; for example,
 * var="q1" gives ${q1}.
 */
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  public class QueryTagNode : BaseTagNode
  {
    public QueryTagNode(BaseNode parent, IDataSourceInfo datasource, QueryTag tag) : base(parent, datasource, tag, null)
    {
    }

    public override string Select
    {
      get { return "${" + tag.getAttribute("var") + "}"; }
    }

    public override int ImageIndex
    {
      get { return 18; }
    }
  }
}
