/*
 * Tree node for one dataset field, adding the IDatasetFieldNode marker to BaseXmlNode and passing
 * parent and datasource straight through.
 */
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
/**
 * A Field (XML element or attribute) in the XML file.
 */

public class XmlDatasetFieldNode : BaseXmlNode, IDatasetFieldNode
{
    public XmlDatasetFieldNode(BaseNode parent, IDataSourceInfo datasource) 
        : base(parent, datasource)
    {
    }
}
}
