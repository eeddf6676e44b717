/*
 * Represents a schema element typed by a named complex type as a tree node that carries the type's
 * name in TypeName. Nodes come either from a schema complex type through the public constructor or
 * from saved XML through FromXml, whose BuildFromXml override reads the name attribute before the
 * base class builds the rest.
 */
using System;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
public class ComplexElementNode : ElementNode, IComplexTypeNode
{
    public ComplexElementNode(DomNode dom, System.Xml.Schema.XmlSchemaComplexType complexType, System.Xml.Schema.XmlSchemaSet xsi, System.Xml.Schema.XmlSchema schema, System.Xml.Schema.XmlSchemaElement element, net.obteren.arrow.datasource.IDataSourceInfo datasource) 
        : base((BaseNode)null, datasource, (BaseTag)null, (MetaDataElement)null)
    {
        // TypeName is set before ctorSetup and copied into text after it, so the displayed text is
        // the type name once construction ends.
        TypeName = complexType.Name;
        ctorSetup(dom, xsi, schema, element);
        text = TypeName;
        description = null;
    }

    protected ComplexElementNode(BaseNode parent, IDataSourceInfo datasource) 
        : base(parent, datasource)
    {
    }


    private ComplexElementNode(ElementNode src) 
        : base(src)
    {
    }


    public String TypeName
    {
        get;
        private set;
    }

    public BaseNode InstantiateComplexType(BaseNode placeholderNode)
    {
        // placeholderNode must be an ElementNode or this cast throws; the copy gets this type's
        // name and copies of its attributes and elements, held by the copy.
        ComplexElementNode newParent = new ComplexElementNode((ElementNode)placeholderNode);
        newParent.TypeName = TypeName;
        newParent.CopyChildren(this);
        return newParent;
    }

    public static ComplexElementNode FromXml(DomNode dom, ElementNode parent, System.Xml.XmlElement elem)
    {
        ComplexElementNode ctn = new ComplexElementNode(parent, null);
        ctn.BuildFromXml(dom, elem);
        return ctn;
    }

	
    protected internal override void BuildFromXml(DomNode dom, System.Xml.XmlElement elem)
    {
        TypeName = elem.GetAttribute("name");
        base.BuildFromXml(dom, elem);
    }
}
}
