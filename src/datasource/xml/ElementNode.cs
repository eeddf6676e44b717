/*
 * Builds one node of a tree of elements and attributes, either from a compiled XML schema set or
 * by streaming a sample XML document through an XmlReader. In both cases every child counts
 * against a shared running total. When the total passes MaxNodes, an ErrorNode is appended and
 * reading at that level stops. In sample documents, sibling elements with the same name are merged
 * into the first one, so a repeated row shows up once with the union of its attributes and
 * children. ToXml and FromXml/BuildFromXml save and restore the tree in a small format of their
 * own. Duplicate and the copy constructor give independent copies of a subtree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
    public class ElementNode : BaseXmlNode
	{
	    /// <summary>
	    /// Holds ElementNode children and, once the node limit is hit, a trailing ErrorNode;
	    /// ChildrenBuildFromXml can also restore saved ErrorNodes here.
	    /// </summary>
	    protected internal List<BaseNode> elements;
	    /// <summary>
	    /// Holds XmlAttributeNode children and, once the node limit is hit, a trailing ErrorNode.
	    /// </summary>
	    protected internal List<BaseNode> attributes;

        // we consider this a complex node if this is set. We also store it here so when we build the
        // XML we know where to dump it out.
        private ComplexElementNode complexElementNode;

        /// <summary>
        /// Schema path: numNodes comes in as the running total for the whole tree and goes out
        /// raised by every descendant this element adds.
        /// </summary>
        public ElementNode(DomNode dom, ElementNode parent, XmlSchemaSet xsi, XmlSchema schema, XmlSchemaElement elem, IDataSourceInfo datasource, ObterenInterfaces.net.obteren.datasource.MetaDataElement metaData, ref int numNodes) : base(parent, datasource, null, metaData)
        {
            ctor(dom, xsi, schema, elem, ref numNodes, null);
        }

        /// <summary>
        /// Sample-document path: the reader must be positioned on this element's start tag; on
        /// return it has consumed the element through its end tag.
        /// </summary>
        public ElementNode(DomNode dom, ElementNode parent, XmlReader reader, IDataSourceInfo datasource, ref int numNodes) : base(parent, datasource)
        {
            ctor(dom, reader, ref numNodes, null);
        }

	    protected ElementNode(IDataSourceInfo datasource) : base(null, datasource)
	    {
	    }

        protected ElementNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
        }

        /// <summary>
        /// Shares the source's child lists rather than copying them; Duplicate relies on this and
        /// then replaces both lists.
        /// </summary>
        protected ElementNode(ElementNode src) : base(src)
        {
            elements = src.elements;
            attributes = src.attributes;
        }

        /// <summary>
        /// Used for element node replacement.
        /// </summary>
	    public ElementNode(BaseNode parent, string text) : base(parent, (IDataSourceInfo)null)
	    {
	        this.text = text;
	        elements = new List<BaseNode>();
	        attributes = new List<BaseNode>();
	    }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="parent">new parent for new node.</param>
        public ElementNode(BaseNode parent, ElementNode src) : base(parent, src)
        {
            complexElementNode = src.complexElementNode;
            CopyChildren(src);
        }

        /// <summary>
        /// Replaces this node's attributes and elements with copies of the source's, held by this node.
        /// </summary>
        protected void CopyChildren(ElementNode src)
        {
            attributes = new List<BaseNode>();
            foreach (var atr in src.attributes.OfType<XmlAttributeNode>())
                attributes.Add(new XmlAttributeNode(this, atr));
            elements = new List<BaseNode>();
            foreach (var ele in src.elements.OfType<ElementNode>())
                elements.Add(new ElementNode(this, ele));
        }

        /// <summary>
        /// Builds the children from metadata, sorting each converted child into attributes or
        /// elements; converted nodes of any other kind are dropped.
        /// </summary>
        public ElementNode(BaseNode parent, IDataSourceInfo datasource, global::net.obteren.tags.BaseTag tag, ObterenInterfaces.net.obteren.datasource.MetaDataElement metaData) : base(parent, datasource, tag, metaData)
        {
            attributes = new List<BaseNode>();
            elements = new List<BaseNode>();
            if (metaData != null)
                foreach (var n in metaData.Children.Select(meta => BaseNode.MetaToBaseNode(this, datasource, meta, tag)))
                {
                    if (n is XmlAttributeNode)
                        attributes.Add(n);
                    else if (n is ElementNode)
                        elements.Add(n);
                }
        }

        public override bool IsComplexType
        {
            get { return complexElementNode != null; }
        }

        public override BaseNode ComplexType
        {
            get { return complexElementNode; }
        }


        /// <summary>
        /// Joins the Value of every top-level markup node from all xs:documentation items; markup
        /// elements have a null Value and add nothing. An all-whitespace or missing result becomes
        /// null, so callers can test for null alone.
        /// </summary>
        internal static string GetDocumentation(XmlSchemaAnnotation annotation)
	    {
	        if (annotation == null)
	            return null;
	        StringBuilder ret = new StringBuilder();
	        foreach (var obj in annotation.Items)
	        {
	            var docs = obj as XmlSchemaDocumentation;
	            if (docs != null)
	                foreach (var node in docs.Markup)
	                    ret.Append(node.Value);
	        }
	        string s = ret.ToString().Trim();
	        return s.Length == 0 ? null : s;
	    }

	    /// <summary>
	    /// Looks up a ref name among the set's global elements first, then its global attributes,
	    /// and returns null if neither has it. XmlQualifiedName equality compares both local name
	    /// and namespace.
	    /// </summary>
	    internal static XmlSchemaAnnotated GetReference(XmlSchemaSet xsi, XmlQualifiedName name)
	    {
	        foreach (DictionaryEntry refer in xsi.GlobalElements)
            {
                var n = (XmlQualifiedName)refer.Key;
                if (n == name)
                    return (XmlSchemaElement)refer.Value;
            }
	        foreach (DictionaryEntry refer in xsi.GlobalAttributes)
	        {
	            var n = (XmlQualifiedName) refer.Key;
	            if (n == name)
	                return (XmlSchemaAttribute) refer.Value;
	        }
	        return null;
	    }

	    protected void ctor(DomNode dom, XmlSchemaSet xsi, XmlSchema schema, XmlSchemaElement element, ref int numNodes, global::net.obteren.utils.ado.WrDatabase.LoadStatus buildStatus)
	    {
            // ctorSetup resolves a ref to the global element it points at, so the name, annotation
            // and type below come from that declaration.
            element = ctorSetup(dom, xsi, schema, element);

            // Elements of a simple type have no attributes or child elements, so the node stays a
            // leaf.
            var complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType == null)
	            return;

            ctorChildren(dom, xsi, schema, ref numNodes, buildStatus, complexType);
        }

        protected XmlSchemaElement ctorSetup(DomNode dom, XmlSchemaSet xsi, XmlSchema schema, XmlSchemaElement element)
        {
            // A ref only carries a name, so the referenced global declaration replaces it before
            // anything is read from it.
            if (!element.RefName.IsEmpty)
                element = (XmlSchemaElement) GetReference(xsi, element.RefName);
            if (!string.IsNullOrEmpty(element.QualifiedName.Namespace))
            {
                // Uses the first prefix that this schema declares for the element's namespace URI.
                // If no prefix matches, nodeNamespace stays unset and Text has no prefix.
                foreach (var nameOn in schema.Namespaces.ToArray().Where(nameOn => nameOn.Namespace == element.QualifiedName.Namespace))
                {
                    nodeNamespace = dom.AddNamespace(nameOn.Name, element.QualifiedName.Namespace);
                    break;
                }
            }

            // Both lists are created here so that ctorChildren and the properties that read them
            // never see null.
            text = element.Name;
            description = GetDocumentation(element.Annotation);
            attributes = new List<BaseNode>();
            elements = new List<BaseNode>();
            return element;
        }

        protected internal void ctorChildren(DomNode dom, XmlSchemaSet xsi, XmlSchema schema, ref int numNodes, global::net.obteren.utils.ado.WrDatabase.LoadStatus buildStatus, XmlSchemaComplexType complexType)
        {
            // Attributes are counted before elements. A type with many attributes can use up the
            // limit before any child element is read.
            numNodes = ctorChildrenReadAttributes(xsi, numNodes, complexType);
            numNodes = ctorChildrenReadElements(dom, xsi, schema, numNodes, buildStatus, complexType.ContentTypeParticle);
        }

        private int ctorChildrenReadElements(DomNode dom, XmlSchemaSet xsi, XmlSchema schema, int numNodes, global::net.obteren.utils.ado.WrDatabase.LoadStatus buildStatus, XmlSchemaParticle particle)
        {
            // Only sequence, choice and all groups contain particles. Anything else, such as a
            // wildcard, adds nothing and leaves the count unchanged.
            var group = particle as XmlSchemaGroupBase;
            if (group == null)
                return numNodes;
            foreach (XmlSchemaObject item in group.Items)
            {
                XmlSchemaParticle child = (XmlSchemaParticle)item;
                var elem = child as XmlSchemaElement;
                if (elem != null)
                {
                    ObterenInterfaces.net.obteren.datasource.MetaDataElement meta = null;
                    // Only a simple-typed child whose value type maps to a DbType other than
                    // Object gets metadata. Its full name is this node's path plus the child name,
                    // for example "root/order" + "/qty".
                    if (elem.ElementSchemaType.Datatype != null)
                    {
                        var desc = GetDocumentation(elem.Annotation);
                        var dbType = global::net.obteren.utils.ado.WrColumn.SystemTypeToDbType(elem.ElementSchemaType.Datatype.ValueType);
                        if (dbType != DbType.Object)
                            meta = new ObterenInterfaces.net.obteren.datasource.MetaDataElement(elem.Name, Select + "/" + elem.Name, null, desc, dbType, ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.ELEMENT);
                    }
                    // The child's constructor is given numNodes by ref, so its whole subtree is
                    // counted before the child itself is counted below.
                    elements.Add(new ElementNode(dom, this, xsi, schema, elem, dataSourceInfo, meta, ref numNodes));
                    if (buildStatus != null)
                        buildStatus(global::net.obteren.utils.ado.WrDatabase.TYPE.SCHEMA_ADD, elem.Name);
                    numNodes++;
                    if (numNodes > MaxNodes)
                    {
                        elements.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
                        break;
                    }
                    continue;
                }
                // A nested group is flattened: its elements become direct children of this node,
                // and the running count is carried through the recursion.
                numNodes = ctorChildrenReadElements(dom, xsi, schema, numNodes, buildStatus, child);
            }
            return numNodes;
        }

        private int ctorChildrenReadAttributes(XmlSchemaSet xsi, int numNodes, XmlSchemaComplexType complexType)
        {
            if (complexType.AttributeUses.Count > 0)
            {
                // AttributeUses is keyed by qualified name; Value holds the compiled attribute
                // declaration.
                var refsIter = complexType.AttributeUses.GetEnumerator();
                while (refsIter.MoveNext())
                {
                    var atr = (XmlSchemaAttribute)refsIter.Value;
                    if (!atr.RefName.IsEmpty)
                    {
                        Trap.trap();
                        atr = (XmlSchemaAttribute)GetReference(xsi, atr.RefName);
                    }
                    string description = GetDocumentation(atr.Annotation);
                    ObterenInterfaces.net.obteren.datasource.MetaDataElement meta = null;
                    if (atr.AttributeSchemaType.Datatype != null)
                    {
                        // Metadata is attached only when the type maps to something other than
                        // DbType.Object. Its path ends in "/@name", the XPath form for an
                        // attribute.
                        var dbType = global::net.obteren.utils.ado.WrColumn.SystemTypeToDbType(atr.AttributeSchemaType.Datatype.ValueType);
                        Trap.trap(dbType == DbType.Object);
                        if (dbType != DbType.Object)
                            meta = new ObterenInterfaces.net.obteren.datasource.MetaDataElement(atr.Name, Select + "/@" + atr.Name, null, description, dbType, ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.ATTRIBUTE);
                    }
                    else
                        Trap.trap();
                    attributes.Add(new XmlAttributeNode(this, dataSourceInfo, atr.Name, description, meta));
                    numNodes++;
                    if (numNodes > MaxNodes)
                    {
                        attributes.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
                        break;
                    }
                }
            }
            return numNodes;
        }


        /// <summary>
        /// Reads one element of a sample document. It returns with the reader on this element's end
        /// tag, or still on the start tag if the element is empty.
        /// </summary>
        protected void ctor(DomNode dom, XmlReader reader, ref int numNodes, global::net.obteren.utils.ado.WrDatabase.LoadStatus buildStatus)
        {
            if (!string.IsNullOrEmpty(reader.NamespaceURI))
                nodeNamespace = dom.AddNamespace(reader.Prefix, reader.NamespaceURI);
            text = reader.LocalName;
            attributes = new List<BaseNode>();
            elements = new List<BaseNode>();

            if (reader.HasAttributes)
            {
                // Namespace declarations are attributes to the reader but are not data, so "xmlns"
                // and "xmlns:*" are skipped and not counted.
                while (reader.MoveToNextAttribute())
                    if (reader.Name != "xmlns" && !reader.Name.StartsWith("xmlns:"))
                    {
                        attributes.Add(new XmlAttributeNode(dom, this, reader, dataSourceInfo));
                        numNodes++;
                        if (numNodes > MaxNodes)
                        {
                            attributes.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
                            break;
                        }
                    }
                // Moves the reader back from the last attribute to the element, so that
                // IsEmptyElement and Read work from the element itself.
                reader.MoveToElement();
            }
            if (reader.IsEmptyElement)
                return;

            // Text, comments and other non-element nodes are skipped. Each child constructor
            // consumes its own subtree, so the next EndElement seen here is this element's own end
            // tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                
                // The child's subtree is counted into a copy first. If the child turns out to be a
                // duplicate, that count is thrown away and only the nodes checkMatch actually
                // moves are added.
                int num = numNodes;
                var newNode = new ElementNode(dom, this, reader, dataSourceInfo, ref num);
                var dupeFound = false;
                // Names are compared with Text, so an element with a prefix and one without it
                // count as different names.
                foreach (ElementNode finalNode in elements)
                    if (finalNode.Text == newNode.Text)
                    {
                        dupeFound = true;
                        checkMatch(finalNode, newNode, ref numNodes);
                        break;
                    }
                if (!dupeFound)
                {
                    // Example: with numNodes at 10 and a new child holding 3 descendants, num
                    // comes back as 13 and numNodes becomes 14 once the child itself is counted.
                    numNodes = num;
                    if (buildStatus != null)
                        buildStatus(global::net.obteren.utils.ado.WrDatabase.TYPE.SCHEMA_ADD, newNode.Text);
                    elements.Add(newNode);
                    numNodes++;
                    if (numNodes > MaxNodes)
                    {
                        elements.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
                        break;
                    }
                }        
            }
        }

        /// <summary>
        /// Merges checkNode into the same-named finalNode. For example, &lt;b x="1"/&gt; followed
        /// by &lt;b y="2"&gt;&lt;c/&gt;&lt;/b&gt; leaves one b with attributes x and y and child c.
        /// </summary>
        private void checkMatch(ElementNode finalNode, ElementNode checkNode, ref int numNodes)
        {
            // Only attributes whose Text is not already on finalNode are moved over, and each
            // moved one is reparented.
            foreach (XmlAttributeNode aNext in checkNode.attributes.OfType<XmlAttributeNode>().Where(
                        checkOn => !finalNode.attributes.Any(finalOn => checkOn.Text == finalOn.Text)))
            {
                aNext.SetParent(finalNode);
                finalNode.attributes.Add(aNext);
                numNodes++;
            	if (numNodes > MaxNodes)
            	{
                    Trap.trap();
            		finalNode.attributes.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
            		break;
            	}
            }
            foreach (var e in checkNode.elements.OfType<ElementNode>())
            {
                var finalMatch = false;
                // Same-named child elements are merged recursively. Only children with no match
                // are reparented and appended.
                foreach (ElementNode finalE in finalNode.elements)
                    if (e.Text == finalE.Text)
                    {
                        finalMatch = true;
                        checkMatch(finalE, e, ref numNodes);
                        break;
                    }
                if (finalMatch) continue;
                e.parent = finalNode;
                finalNode.elements.Add(e);
                numNodes++;
                if (numNodes <= MaxNodes)
                    continue;
                Trap.trap();
                finalNode.elements.Add(new ErrorNode(finalNode, dataSourceInfo, new ApplicationException(Resources.GlobalStrings.BaseNode_exceededMaxNodes)));
                break;
            }
        }

        /// <summary>
        /// Adds the namespace prefix when there is one, for example "ns:item". ToXml saves the bare
        /// text and stores the namespace separately.
        /// </summary>
        public override string Text => nodeNamespace == null ? text : nodeNamespace.Prefix + ":" + text;

        public override string Description => description;

        /// <summary>
        /// Builds the path by joining the ancestors' Text values with "/". For example, a parent
        /// path "root" and Text "ns:item" give "root/ns:item".
        /// </summary>
        public override string Select
        {
            get
            {
                if (parent == null)
                    return Text;
                var sel = parent.Select;
                if (sel.EndsWith("/"))
                {
                    Trap.trap();
                    return sel + Text;
                }
                return sel + "/" + Text;
            }
        }
        
        /// <summary>
        /// When metadata is present its property set is returned as is. Otherwise a new dictionary
        /// is built from the name, namespace, description and kind.
        /// </summary>
        public override Dictionary<string, string> Properties
        {
            get
            {
                if (metaData != null)
                    return metaData.Properties;
                Dictionary<string, string> ret = new Dictionary<string, string>();
                ret["Name"] = Text;
                if (nodeNamespace != null)
                    ret["Namespace"] = nodeNamespace.Url;
                if (!string.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                ret["Meta Type"] = ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.ELEMENT.ToString();
                ret["Is Complex Type"] = IsComplexType.ToString(CultureInfo.InvariantCulture);
                return ret;
            }

        }

        public override int ImageIndex => 10;

        /// <summary>
        /// Returns a new list each call, with attributes first and then elements, so a caller can
        /// change it without touching the node.
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            get
            {
                List<BaseNode> ret = new List<BaseNode>();
                ret.AddRange(attributes);
                ret.AddRange(elements);
                return ret;
            }
        }

	    /// <summary>
	    /// Gives a deep copy under the new parent. Only the top node is renamed to "." when
	    /// rootIsDot is set; every descendant is copied with false.
	    /// </summary>
	    public override BaseXmlNode Duplicate(BaseXmlNode par, bool rootIsDot)
	    {
	        var n = new ElementNode(this) {parent = par};
	        if (rootIsDot)
	            n.text = ".";

	        Trap.trap();
	        // Replaces the lists that the protected copy constructor shared with this node, so the
	        // copy and the original can be changed independently.
	        n.attributes = new List<BaseNode>();
	        for (var i = 0; i < attributes.Count(); i++)
                if (attributes[i] is XmlAttributeNode)
                    n.attributes.Add(((XmlAttributeNode)attributes[i]).Duplicate(n, false));
                else if (attributes[i] is ErrorNode)
                    n.attributes.Add(((ErrorNode)attributes[i]).Duplicate(n));
	        n.elements = new List<BaseNode>();
	        for (var i = 0; i < elements.Count(); i++)
	            if (elements[i] is ElementNode)
	                n.elements.Add(((ElementNode)elements[i]).Duplicate(n, false));
	            else if (elements[i] is ErrorNode)
	                n.elements.Add(((ErrorNode)elements[i]).Duplicate(n));
	        Trap.trap(complexElementNode != null);
	        // The complex type node is shared by reference, not copied.
	        n.complexElementNode = complexElementNode;
	        return n;
	    }

        /// <summary>
        /// Writes the form that BuildFromXml reads back: &lt;element name display ...&gt; holding
        /// an optional &lt;attributes&gt; wrapper followed by child &lt;element&gt;/&lt;error&gt;
        /// entries.
        /// </summary>
        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("element");
            xmlWriter.WriteAttributeString("name", text);
            if (!String.IsNullOrEmpty(description))
                xmlWriter.WriteAttributeString("description", description);
            if (nodeNamespace != null)
                xmlWriter.WriteAttributeString("namespace", nodeNamespace.Url);
            // The bool is written as "True" or "False"; BuildFromXml lowercases the value before
            // comparing it with "true".
            xmlWriter.WriteAttributeString("display", display.ToString(CultureInfo.InvariantCulture));
            if (metaData != null)
            {
                xmlWriter.WriteAttributeString("metadata-fullname", metaData.FullName);
                // DbType is saved by enum name so that Enum.Parse can restore it on load.
                xmlWriter.WriteAttributeString("metadata-dbtype", metaData.DataType.ToString());
            }
            if (complexElementNode != null)
                xmlWriter.WriteAttributeString("complex-type", complexElementNode.TypeName);
            ChildrenToXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The &lt;attributes&gt; wrapper is written only when there are attributes. Child elements
        /// go directly after it, in list order.
        /// </summary>
        private void ChildrenToXml(XmlWriter xmlWriter)
        {
            if (attributes.Any())
            {
                xmlWriter.WriteStartElement("attributes");
                foreach (var attribute in attributes)
                    attribute.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            foreach (var element in elements)
                element.ToXml(xmlWriter);
        }

        public static ElementNode FromXml(DomNode dom, ElementNode parent, XmlElement elem)
        {
            // Restored nodes carry no data source; BuildFromXml then fills in everything else.
            var ret = new ElementNode(parent, (IDataSourceInfo)null);
            ret.BuildFromXml(dom, elem);
            return ret;
        }

	    protected internal virtual void BuildFromXml(DomNode dom, XmlElement elem)
        {
            text = elem.GetAttribute("name");
            description = elem.GetAttribute("description");
            display = (elem.GetAttribute("display").ToLower() == "true");
            if (elem.HasAttribute("namespace"))
                nodeNamespace = dom.GetNamespace(elem.GetAttribute("namespace"));
            if (elem.HasAttribute("metadata-dbtype"))
                metaData = new ObterenInterfaces.net.obteren.datasource.MetaDataElement(text, elem.GetAttribute("metadata-fullname"), null, description, (DbType)Enum.Parse(typeof(DbType), elem.GetAttribute("metadata-dbtype")), ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.ELEMENT);
            if (elem.HasAttribute("complex-type"))
                complexElementNode = dom.ComplexTypes.FirstOrDefault(node => ((IComplexTypeNode)node).TypeName == elem.GetAttribute("complex-type"));
            ChildrenBuildFromXml(dom, elem);
        }

        private void ChildrenBuildFromXml(DomNode dom, XmlElement elem)
        {
            attributes = new List<BaseNode>();
            var refers = elem.SelectNodes("./attributes/attribute");
            if (refers != null)
            {
                foreach (var atr in refers.Cast<XmlNode>().Select(atrOn => XmlAttributeNode.FromXml(dom, this, (XmlElement) atrOn)))
                    attributes.Add(atr);
            }
            elements = new List<BaseNode>();
            // All child elements are visited here, including the <attributes> wrapper, which the
            // switch ignores because it only handles "element" and "error".
            refers = elem.SelectNodes("./*");
            if (refers != null)
                foreach (XmlNode next in refers)
                    switch (next.Name)
                    {
                        case "element":
                            elements.Add(FromXml(dom, this, (XmlElement) next));
                            break;
                        case "error":
                            elements.Add(ErrorNode.FromXml(this, (XmlElement) next));
                            break;
                    }
        }
    }
}
