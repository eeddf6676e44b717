using System.Xml;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.tags
{
  /// <summary>
  /// A node in the data source tree for a tag of the template (query, forEach).
  /// </summary>
  public abstract class BaseTagNode : BaseNode
  {
    protected BaseTagNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
      : base(parent, datasource, tag, metaData)
    {
    }

    public override string Text
    {
      get { return tag.getAttribute("var") ?? tag.safeToText(); }
    }

    public override string Description
    {
      get { return tag.safeToText(); }
    }

    public override void ToXml(XmlWriter xmlWriter)
    {
      throw new System.NotImplementedException("not needed for tag nodes");
    }
  }
}
