/*
 * Builds the root node of an XML data source's structure tree, either from a schema or by scanning
 * the data document itself, and holds the namespace prefixes and complex types attached to that
 * root. The main constructor first tries to find and compile a schema. If the schema yields an
 * element, it creates the complex type nodes, then their children, then the root element.
 * Otherwise it reads the first element of the document with inline schema processing. Namespaces
 * are keyed by URL so each URL keeps one prefix, and ToXml and FromXml write and read them with
 * the complex types beside the inherited element tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.utils;
using net.obteren.env;
using net.obteren.tags;
using net.obteren.utils.ado;
using net.obteren.util.AccessProviders;
using net.obteren.morph;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.datasource.xml;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
    public class DomNode : ElementNode
    {
        /// <summary>
        /// Keyed by namespace URL, so AddNamespace can detect a repeated URL directly; prefix
        /// uniqueness is checked separately by scanning the values.
        /// </summary>
        private readonly Dictionary<string, XPathNamespace> domNamespaces = new Dictionary<string, XPathNamespace>();

        public DomNode(XmlDataSourceInfo datasource, string filename, WrDatabase.LoadStatus buildStatus) : base(datasource)
        {
            ComplexTypes = new List<ComplexElementNode>();

            // DTDs are allowed, but with no resolver external references are not fetched.
            XmlReaderSettings readerSettings = new XmlReaderSettings { ProhibitDtd = false, XmlResolver = null };

            XmlSchemaSet xschemas = new XmlSchemaSet();
            // Any failure while locating, reading or compiling the schema discards it and leaves
            // an empty set, which sends construction down the document-scanning path below.
            try
            {
                string schemaFile;
                // In url mode SchemaUrl only decides whether a schema is loaded; the location
                // actually read is SchemaConnectionString, so a null SchemaUrl means no schema.
                if (datasource.Schema == XmlDataSourceInfo.SCHEMA.url)
                    schemaFile = datasource.SchemaUrl;
                else
                    schemaFile = null;

                // The data document is scanned element by element until one has a non-empty
                // noNamespaceSchemaLocation attribute. Empty values are reset to null so a later
                // element can still supply it, and if none does, no schema is loaded.
                if (datasource.Schema == XmlDataSourceInfo.SCHEMA.xsi)
                {
                    Trap.trap();
                    using (var reader = XmlReader.Create(new DotNetInputStream(AccessProviderFactory.getAccessProvider(datasource.ConnectionString).readImport(datasource.ConnectionString, null).getStream()), readerSettings))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                schemaFile = reader.GetAttribute("noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                                if (!string.IsNullOrEmpty(schemaFile))
                                    break;
                                else
                                    schemaFile = null;
                            }
                        }
                    }
                }
                if (schemaFile != null)
                {
                    // In xsi mode the location found in the document is combined with the
                    // directory of the data source Url, so a relative schema name is looked up
                    // beside the data file.
                    string schemaConnectionString = datasource.Schema == XmlDataSourceInfo.SCHEMA.xsi ? FileUtils.CombineFullPath(FileUtils.GetDirectoryName(datasource.Url), schemaFile) : datasource.SchemaConnectionString;
                    var schemaResponse = AccessProviderFactory.getAccessProvider(schemaConnectionString).readImport(schemaConnectionString, null);
                    using (var schemaReader = XmlReader.Create(new DotNetInputStream(schemaResponse.getStream()), readerSettings))
                        xschemas.Add(XmlSchema.Read(schemaReader, null));
                    schemaResponse.close();
                }
                // Compiled only when a schema was actually added.
                if (xschemas.Count > 0)
                    xschemas.Compile();
            }
            catch (Exception)
            {
                xschemas = new XmlSchemaSet();
            }

            int tempId = 0;

            // Only the first global element of the first schema is used; the return after building
            // it skips the document-scanning path.
            if (xschemas.Count > 0)
            {
                foreach (XmlSchema schema in xschemas.Schemas())
                {
                    // schemas only have 1 element each
                    foreach (XmlSchemaElement element in schema.Elements.Values)
                    {
                        // Maps each complex type node back to its schema type so the second pass
                        // can build that node's children.
                        IDictionary<ComplexElementNode, XmlSchemaComplexType> tmp = new Dictionary<ComplexElementNode, XmlSchemaComplexType>();
                        foreach (object type in schema.SchemaTypes.Values)
                        {
                            // Named types that are not complex, such as simple types, get no node.
                            XmlSchemaComplexType tag = type as XmlSchemaComplexType;
                            if (tag == null)
                            {
                                Trap.trap();
                                continue;
                            }
                            ComplexElementNode thenode = new ComplexElementNode(this, tag, xschemas, schema, element, datasource);
                            ComplexTypes.Add(thenode);
                            tmp[thenode] = tag;
                        }
                        // Children are built in a second pass, after every complex type node of
                        // this schema exists. tempId is shared by reference with the root build so
                        // ids keep counting upward across both.
                        foreach (ComplexElementNode node in ComplexTypes)
                            node.ctorChildren(this, xschemas, schema, ref tempId, buildStatus, tmp[node]);
                        ctor(this, xschemas, schema, element, ref tempId, buildStatus);
                        return;
                    }
                }
            }

            {
                // Without a usable schema, validation is switched on so an inline schema in the
                // document is processed. The reader is handed to ctor while positioned on the
                // first element, and the loop stops there.
                readerSettings.ValidationType = ValidationType.Schema;
                readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.AllowXmlAttributes;

                var accessProvider = AccessProviderFactory.getAccessProvider(datasource.ConnectionString);
                var response = accessProvider.readImport(datasource.ConnectionString, null);
                using (XmlReader reader = XmlReader.Create(new DotNetInputStream(response.getStream()), readerSettings))
                {
                    while (reader.Read())
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            ctor(this, reader, ref tempId, buildStatus);
                            break;
                        }
                }
                response.close();
            }
        }

        /// <summary>
        /// The complex type list is copied into a new list, so adding to one node's list leaves the
        /// other unchanged, though the ComplexElementNode objects themselves are shared.
        /// </summary>
        public DomNode(DomNode src) : base(src)
        {
            Trap.trap(src.dataSourceInfo != null);
            ComplexTypes = new List<ComplexElementNode>(src.ComplexTypes);
        }

        public DomNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData)
        {
            ComplexTypes = new List<ComplexElementNode>();
        }

        public DomNode(XmlDataSourceInfo datasource) : base(datasource)
        {
            ComplexTypes = new List<ComplexElementNode>();
        }

        internal IList<ComplexElementNode> ComplexTypes { get; private set; }

        /// <summary>
        /// True only once at least one child element exists.
        /// </summary>
        public bool Populated => elements != null && elements.Any();

        /// <summary>
        /// XPath of the root element, e.g. Text "orders" gives "/orders".
        /// </summary>
        public override string Select => "/" + Text;

        public XPathNamespace[] Namespaces => domNamespaces.Select(nsOn => nsOn.Value).ToArray();

        /// <summary>
        /// A known URL returns its existing entry whatever prefix is asked for. An empty prefix
        /// takes the default prefix. A clashing prefix is renumbered until unique: with "ns" taken
        /// it becomes "ns1", and if "ns1" is also taken its trailing digits 1 are parsed and
        /// incremented to give "ns2".
        /// </summary>
        public XPathNamespace AddNamespace(string prefix, string url)
        {
            if (domNamespaces.ContainsKey(url))
                return domNamespaces[url];

            if (string.IsNullOrEmpty(prefix))
                prefix = MiscUtils.DefaultNamespacePrefix;

            // Re-checked after every renumbering, since the new prefix may itself be taken.
            while (domNamespaces.Any(nsOn => nsOn.Value.Prefix == prefix))
            {
                int off = prefix.Length;
                while (off > 0 && char.IsDigit(prefix[off - 1]))
                    off--;
                if (off == prefix.Length)
                    // ends in "NS", so we can append a number
                    prefix += "1";
                else
                {
                    Trap.trap();
                    // +1 to end "ns1" in next pass through
                    int num = int.Parse(prefix.Substring(off));
                    prefix = prefix.Substring(0, off) + (num + 1);
                }
            }

            var ns = new XPathNamespace(prefix, url);
            domNamespaces.Add(url, ns);
            return ns;
        }

        /// <summary>
        /// Linear search over the values; returns null when the URL has not been registered.
        /// </summary>
        public XPathNamespace GetNamespace(string url)
        {
            return domNamespaces.Where(nsOn => nsOn.Value.Url == url).Select(nsOn => nsOn.Value).FirstOrDefault();
        }

        /// <summary>
        /// Namespaces and complex types are written after the base element output, and each wrapper
        /// is written only when its collection is non-empty; FromXml reads back these same element
        /// names.
        /// </summary>
        public override void ToXml(XmlWriter xmlWriter)
        {
            base.ToXml(xmlWriter);
            
            if (domNamespaces.Count > 0)
            {
                xmlWriter.WriteStartElement("namespaces");
                foreach (var ns in domNamespaces)
                {
                    xmlWriter.WriteStartElement("namespace");
                    xmlWriter.WriteAttributeString("prefix", ns.Value.Prefix);
                    xmlWriter.WriteAttributeString("url", ns.Value.Url);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            if (ComplexTypes.Count > 0)
            {
                xmlWriter.WriteStartElement("complex-types");
                foreach (var ct in ComplexTypes)
                    ct.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Restores a node written by ToXml. Namespaces go back through AddNamespace, so a repeated
        /// URL is merged and a clashing prefix is renumbered. Complex types are rebuilt before the
        /// element tree, and the single child "element" supplies the tree.
        /// </summary>
        public static BaseNode FromXml(XmlElement elem, XmlDataSourceInfo datasource)
        {
            var node = new DomNode(datasource);
            var els = elem.SelectNodes("./namespaces/namespace");
            if (els != null && els.Count > 0)
            {
                foreach (XmlElement nel in els)
                    node.AddNamespace(nel.GetAttribute("prefix"), nel.GetAttribute("url"));
            }

            els = elem.SelectNodes("./complex-types/element");
            if (els != null && els.Count > 0)
            {
                foreach (XmlElement nel in els)
                    node.ComplexTypes.Add(ComplexElementNode.FromXml(node, node, nel));
            }

            // The cast gives null when there is no ./element child, and that null is passed on to
            // BuildFromXml.
            elem = (XmlElement) elem.SelectSingleNode("./element");
            node.BuildFromXml(node, elem);
            return node;
        }
    }
}
