/*
 * Groups the set tags in scope under one node shown as <wr:set/>, with a child node for each tag
 * named by its var attribute. The children are built once in the constructor, and the group itself
 * has no description or select.
 */
using System.Collections.Generic;
using System.Xml;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  /// <summary>
  /// The set tags in scope, as a group in the data tree: one ${var} node for each set's var.
  /// </summary>
  public class SetGroupNode : BaseNode
  {
    private readonly IList<BaseNode> children;

    /// <summary>
    /// Tag and metadata are null because the group stands for no single tag.
    /// </summary>
    public SetGroupNode(BaseNode parent, IDataSourceInfo datasource, IEnumerable<DataSourceHandlerBase.TagData> setTags) : base(parent, datasource, null, null)
    {
      children = new List<BaseNode>();
      // Two set tags with the same var give two child nodes; nothing here merges them.
      foreach (DataSourceHandlerBase.TagData datum in setTags)
        children.Add(new VariableGroupNode.VarNode(this, datasource, datum.Tag.getAttribute("var")));
    }

    #region overrides

    public override string Text
    {
      get { return "<wr:set/>"; }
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
      get { return 21; }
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
