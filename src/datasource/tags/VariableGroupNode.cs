/*
 * Groups the template variables under one node shown as Variables, with a VarNode child for each
 * variable built once in the constructor. The group has no description or select of its own.
 */
using System.Collections.Generic;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  /// <summary>
  /// The template variables in scope, as a group in the data tree: one ${name} node each.
  /// </summary>
  public class VariableGroupNode : BaseNode
  {
    private readonly IList<BaseNode> children;

    public VariableGroupNode(BaseNode parent, IDataSourceInfo datasource, IEnumerable<TemplateVar> templateVars) : base(parent, datasource, null, null)
    {
      children = new List<BaseNode>();
      // Children keep the order of templateVars, and an empty sequence leaves the group with no
      // children.
      foreach (TemplateVar var in templateVars)
        children.Add(new VarNode(this, datasource, var.Name));
    }

    #region overrides

    public override string Text
    {
      get { return "Variables"; }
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
      get { return 24; }
    }

    public override IEnumerable<BaseNode> Children
    {
      // The same list is returned each time, not a copy.
      get { return children; }
    }

    public override void ToXml(XmlWriter xmlWriter)
    {
      throw new System.NotImplementedException("not needed for tag nodes");
    }
    #endregion // overrides

    /// <summary>One variable: shows and selects ${name}.</summary>
    internal sealed class VarNode : VariableBaseNode
    {
      public VarNode(BaseNode parent, IDataSourceInfo datasource, string name) : base(parent, datasource, null, null)
      {
        // Only the text is set here, to the variable's name; the node has no tag or metadata.
        text = name;
      }
    }
  }
}
