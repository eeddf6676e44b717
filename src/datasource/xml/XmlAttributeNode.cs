/*
 * Models one attribute in an XML data source tree. It provides the attribute's display text (with
 * the namespace prefix when there is one), a select path built from the parent's path, and a
 * property map. Nodes are created from an XmlReader during scanning, from plain text, or from
 * metadata. ToXml writes an "attribute" element, and FromXml rebuilds the node from it by
 * resolving the namespace URL against the shared DomNode. Duplicate copies the node under a new
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.xml {
  public class XmlAttributeNode : BaseXmlNode {
    public XmlAttributeNode(DomNode dom, ElementNode parent, XmlReader reader, IDataSourceInfo datasource)
      : base(parent, datasource) {
      // Only a non-empty namespace URI is registered, so unqualified attributes keep nodeNamespace
      // null and their Text stays unprefixed.
      if (!String.IsNullOrEmpty(reader.NamespaceURI))
        nodeNamespace = dom.AddNamespace(reader.Prefix, reader.NamespaceURI);
      text = reader.LocalName;
    }

    public XmlAttributeNode(nodes.BaseNode parent, string text) : base(parent, (IDataSourceInfo)null) {
      this.text = text;
    }

    public XmlAttributeNode(nodes.BaseNode parent, string text, string description) : base(parent, (IDataSourceInfo)null) {
      this.text = text;
      this.description = description;
    }

    protected XmlAttributeNode(XmlAttributeNode src) : base(src) {
    }

    public XmlAttributeNode(nodes.BaseNode parent, XmlAttributeNode src) : base(parent, src) {
    }

    public XmlAttributeNode(nodes.BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
      : base(parent, datasource, tag, metaData) {
    }

    public XmlAttributeNode(nodes.BaseNode parent, IDataSourceInfo datasource, string text, string description, MetaDataElement metaData)
      : base(parent, datasource, null, metaData) {
      this.text = text;
      this.description = description;
    }

    public override BaseXmlNode Duplicate(BaseXmlNode par, bool rootIsDot) {
      // The copy is attached to par, so its Select path is then built from par's path.
      XmlAttributeNode node = new XmlAttributeNode(this) { parent = par };
      return node;
    }

    public override string Text {
      get {
        if (nodeNamespace == null)
          return text;
        // For example, prefix "x" and text "id" give "x:id".
        return nodeNamespace.Prefix + ":" + text;
      }
    }

    public override string Description {
      get {
        return description;
      }
    }

    public override string Select {
      get {
        if (parent == null)
          return "@" + Text;
        string sel = parent.Select;
        // A trailing slash on the parent path is dropped so the join does not produce "//@". For
        // example, parent "/root/" and Text "id" give "/root/@id".
        if (sel.EndsWith("/"))
          sel = sel.Substring(0, sel.Length - 1);
        return sel + "/@" + Text;
      }
    }

    public override Dictionary<string, string> Properties {
      get {
        // When metadata is attached, its properties replace the computed map entirely.
        if (metaData != null)
          return metaData.Properties;
        Dictionary<string, string> props = new Dictionary<string, string>();
        props["Name"] = Text;
        if (nodeNamespace != null)
          props["Namespace"] = nodeNamespace.Url;
        if (!String.IsNullOrEmpty(Description))
          props["Description"] = Description;
        props["Meta Type"] = MetaDataElement.NODE_TYPE.ATTRIBUTE.ToString();
        props["Is Complex Type"] = IsComplexType.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return props;
      }
    }

    public override string VarSelect {
      get {
        return "@" + Text;
      }
    }

    public override int ImageIndex {
      get {
        return 11;
      }
    }

    public override void ToXml(XmlWriter xmlWriter) {
      xmlWriter.WriteStartElement("attribute");
      xmlWriter.WriteAttributeString("text", text);
      if (!String.IsNullOrEmpty(description))
        xmlWriter.WriteAttributeString("description", description);
      if (nodeNamespace != null)
        xmlWriter.WriteAttributeString("namespace", nodeNamespace.Url);
      // Written with the invariant culture because FromXml lower-cases this value and compares it
      // to "true".
      xmlWriter.WriteAttributeString("display", display.ToString(System.Globalization.CultureInfo.InvariantCulture));
      if (metaData != null) {
        xmlWriter.WriteAttributeString("metadata-fullname", metaData.FullName);
        // FromXml rebuilds the metadata only when this attribute is present, parsing the DbType
        // name back with Enum.Parse.
        xmlWriter.WriteAttributeString("metadata-dbtype", metaData.DataType.ToString());
      }
      xmlWriter.WriteEndElement();
    }

    public static XmlAttributeNode FromXml(DomNode dom, ElementNode parent, System.Xml.XmlElement elem) {
      // GetAttribute returns an empty string for a missing attribute, so an absent description
      // stays empty and an absent display reads as false.
      XmlAttributeNode node = new XmlAttributeNode(parent, elem.GetAttribute("text")) { description = elem.GetAttribute("description"), display = elem.GetAttribute("display").ToLower() == "true" };
      if (elem.HasAttribute("namespace"))
        node.nodeNamespace = dom.GetNamespace(elem.GetAttribute("namespace"));
      if (elem.HasAttribute("metadata-dbtype"))
        node.metaData = new MetaDataElement(node.text, elem.GetAttribute("metadata-fullname"), null, node.description, (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), elem.GetAttribute("metadata-dbtype")), ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.ATTRIBUTE);
      return node;
    }

    /// <summary>
    /// Changing the parent also changes the path that Select builds.
    /// </summary>
    public void SetParent(ElementNode node) {
      parent = node;
    }
  }
}
