/*
 * Groups several forEach tags under one tree node whose text is always <wr:forEach/> and whose
 * description and select value are null. The constructor wraps each TagData's Tag, cast to
 * ForEachTag, in a ForEachTagNode parented to this group, keeping the input order. Children
 * returns that list.
 */
using System.Collections.Generic;
using System.Xml;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  public class ForEachGroupNode : BaseNode
  {
    private readonly IList<BaseNode> children;

    public ForEachGroupNode(BaseNode parent, IDataSourceInfo datasource,
      IEnumerable<DataSourceHandlerBase.TagData> forEachTags) : base(parent, datasource, null, null)
    {
      Trap.trap();
      children = new List<BaseNode>();
      // An empty sequence gives a group with no children. A TagData whose Tag is not a ForEachTag
      // throws InvalidCastException during the cast.
      foreach (DataSourceHandlerBase.TagData datum in forEachTags)
      {
        ForEachTagNode fetn = new ForEachTagNode(this, datasource, (ForEachTag)datum.Tag);
        children.Add(fetn);
      }
    }

    #region overrides

    public override string Text
    {
      get { return "<wr:forEach/>"; }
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
      get { return 19; }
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
