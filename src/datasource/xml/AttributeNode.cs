/*
 * Represents one XML attribute as a node in the data source tree. It is created in one of four
 * ways: from an XmlReader positioned on the attribute, from a name and description with optional
 * metadata, by copying another node, or from the element that ToXml writes. Its displayed name
 * carries the namespace prefix, and its select path is the parent's path with "/@name" appended.
 * ToXml and FromXml round-trip the name, description, display flag, namespace URL and metadata
 * type. FromXml looks the namespace up again in the DomNode by its URL.
 */
using System;
using System.Globalization;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using System.Xml; 
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
    /// <summary>
    /// Any attribute of an element node.
    /// </summary>
    public class AttributeNode : BaseXmlNode
    {
        ///<summary>
        /// Create the node from the attribute the reader is positioned on.
        ///</summary>
        ///<param name="dom">Holds the namespaces.</param>
        ///<param name="parent">Parent element node.</param>
        ///<param name="reader">Reader positioned on the attribute.</param>
        ///<param name="datasource">Data source this node belongs to.</param>
        public AttributeNode(DomNode dom, ElementNode parent, XmlReader reader, IDataSourceInfo datasource) : base(parent, datasource)
        {
            // Only a non-empty namespace URI registers a namespace with the dom. An unprefixed
            // attribute has an empty URI, so nodeNamespace stays null and Text shows the bare
            // local name.
            if (!string.IsNullOrEmpty(reader.NamespaceURI))
                nodeNamespace = dom.AddNamespace(reader.Prefix, reader.NamespaceURI);
            // LocalName excludes the prefix. Text adds the prefix back from the namespace object,
            // not from the reader.
            text = reader.LocalName;
        }

        ///<summary>Constructor.
        /// </summary>
        ///<param name="parent">Parent this node or null.</param>
        ///<param name="text">Name of node.</param>
        private AttributeNode(BaseNode parent, string text) : base(parent, null)
        {
            // FromXml uses this constructor and then sets description, display, namespace and
            // metadata itself.
            this.text = text;
        }

        ///<summary>Constructor.
        /// </summary>
        ///<param name="parent">Parent this node or null.</param>
        ///<param name="text">Name of node.</param>
        ///<param name="description">Initial description of the node.</param>
        public AttributeNode(BaseNode parent, string text, string description) : base(parent, null)
        {
            this.text = text;
            this.description = description;
        }


        ///<summary>
        /// Create an attribute node from one already existing.
        ///</summary>
        ///<param name="src">Node to copy.</param>
        protected AttributeNode(AttributeNode src) : base(src)
        {
        }

        /// <summary>
        /// The base constructor does all of the copying here and applies the given parent.
        /// </summary>
        public AttributeNode(BaseNode parent, AttributeNode src) : base(parent, src)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent node.</param>
        /// <param name="datasource">Data source this node belongs to.</param>
        /// <param name="tag">Tag for this node. Can be null </param>
        /// <param name="metaData">Meta data on this tag.</param>
        public AttributeNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData)
        {
        }

        /// <summary>Constructor.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="datasource"></param>
        /// <param name="text">Name of node (eg Name).</param>
        /// <param name="description">Description of node (eg what to name graphs or columns).</param>
        /// <param name="metaData">Meta data on this tag.</param>
        public AttributeNode(BaseNode parent, IDataSourceInfo datasource, string text, string description, MetaDataElement metaData) : base(parent, datasource, null, metaData)
        {
            this.text = text;
            this.description = description;
        }


        /// <summary>
        /// Create a duplicate of this node with a new parent.
        /// </summary>
        /// <param name="par">New parent.</param>
        /// <param name="rootIsDot">If the root element of a section (so its "." means the user's root node)</param>
        /// <returns></returns>
        public override BaseXmlNode Duplicate(BaseXmlNode par, bool rootIsDot)
        {
            // The copy constructor carries over the base state, then parent is replaced. rootIsDot
            // plays no part for attributes.
            AttributeNode ret = new AttributeNode(this) {parent = par};
            return ret;
        }

        /// <summary>
        /// Text to display for this node in the designer (how it appears in the ddl definition file).
        /// </summary>
        public override string Text
        {
            get
            {
                if (nodeNamespace == null)
                    return text;
                // For example, prefix "xs" and text "lang" give "xs:lang".
                return nodeNamespace.Prefix + ':' + text;
            }
        }

        /// <summary>
        /// Description of this node in the designer (what the user was displayed on import).
        /// </summary>
        public override string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Select, as it appears in a tag, to grab this node (from the current context node).
        /// </summary>
        public override string Select
        {
            get
            {
                // With no parent the select is relative to the context node, for example
                // "@xs:lang".
                if (parent == null)
                    return string.Format("@{0}", Text);
                string ret = parent.Select;
                // One trailing slash is removed so that a parent select of "order/" gives
                // "order/@id" rather than "order//@id".
                if (ret.EndsWith("/"))
                    ret = ret.Substring(0, ret.Length - 1);
                return ret + @"/@" + Text;
            }
        }

        /// <summary>
        /// Get the properties of this element.
        /// </summary>
        public override Dictionary<String, string> Properties
        {
            get
            {
                // When metadata is present, its dictionary is returned as is, and none of the keys
                // built below are added.
                if (metaData != null)
                    return metaData.Properties;
                Dictionary<String, string> ret = new Dictionary<String, string>();
                ret["Name"] = Text;
                if (nodeNamespace != null)
                    ret["Namespace"] = nodeNamespace.Url;
                if (!String.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                // The built dictionary always holds Name, Meta Type and Is Complex Type. Namespace
                // and Description appear only when set.
                ret["Meta Type"] = MetaDataElement.NODE_TYPE.ATTRIBUTE.ToString();
                ret["Is Complex Type"] = IsComplexType.ToString(CultureInfo.InvariantCulture);
                return ret;
            }
        }

        ///<summary>
        /// VarSelect, as it appears in a matching text tag, to grab this node (from the current context node).
        ///</summary>
        /// <remarks>Used to return the select string appened to $.</remarks>
        public override string VarSelect {
            get {
                // Uses the same prefixed name as Text but without the parent path, so "id" gives
                // "@id".
                return '@' + Text;
            }
        }

        /// <summary>
        /// Index of the image for this node.
        /// </summary>
        public override int ImageIndex
        {
            // Every attribute node returns the same image index, whatever its namespace or
            // metadata.
            get { return 11; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("attribute");
            // The unprefixed text is written here and the namespace URL is written separately.
            // FromXml rebuilds the prefix from the dom.
            xmlWriter.WriteAttributeString("text", text);
            if (!string.IsNullOrEmpty(description))
                xmlWriter.WriteAttributeString("description", description);
            if (nodeNamespace != null)
                xmlWriter.WriteAttributeString("namespace", nodeNamespace.Url);
            // Written as "True" or "False". FromXml lowercases the value before comparing it with
            // "true".
            xmlWriter.WriteAttributeString("display", display.ToString(CultureInfo.InvariantCulture));
            if (metaData != null)
            {
                // Only the full name and the DbType name are saved. FromXml rebuilds the
                // MetaDataElement from these plus the node's text and description, so other
                // metadata content does not survive the round trip.
                xmlWriter.WriteAttributeString("metadata-fullname", metaData.FullName);
                xmlWriter.WriteAttributeString("metadata-dbtype", metaData.DataType.ToString());
            }
            xmlWriter.WriteEndElement();
        }

        public static AttributeNode FromXml(DomNode dom, ElementNode parent, XmlElement elem)
        {
            // GetAttribute returns an empty string for an absent attribute. A missing description
            // therefore becomes empty, and a missing display becomes false.
            AttributeNode node = new AttributeNode(parent, elem.GetAttribute("text")) {description = elem.GetAttribute("description"), display = elem.GetAttribute("display").ToLower() == "true"};
            if (elem.HasAttribute("namespace"))
                node.nodeNamespace = dom.GetNamespace(elem.GetAttribute("namespace"));
            // Metadata is rebuilt only when a dbtype was saved. Enum.Parse throws if the saved
            // name is not a DbType member.
            if (elem.HasAttribute("metadata-dbtype"))
                node.metaData = new MetaDataElement(node.text, elem.GetAttribute("metadata-fullname"), null, node.description, (System.Data.DbType) Enum.Parse(typeof (System.Data.DbType), elem.GetAttribute("metadata-dbtype")), MetaDataElement.NODE_TYPE.ATTRIBUTE);

            return node;
        }

        public void SetParent(ElementNode node)
        {
            // Only the field is reassigned. Select afterwards builds on the new parent's path.
            parent = node;
        }
    }
}
