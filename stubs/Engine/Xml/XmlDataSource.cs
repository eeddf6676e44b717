// Stand-in for the reporting engine's XML data sources (XPath 1.0 on System.Xml, XPath 2.0 on the XPath2 package), as this library calls them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using global::net.obteren.datasource;
using global::net.obteren.tags;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using Wmhelp.XPath2;
using CS = net.obteren.util.StringUtils;

namespace ObterenReportsDrivers.net.obteren.datasource.xml
{
    /// <summary>A namespace of an XML document and the prefix the selects use for it.</summary>
    public partial class XPathNamespace
    {
        public XPathNamespace(string prefix, string url)
        {
            Prefix = prefix;
            Url = url;
        }

        public string Prefix { get; private set; }
        public string Url { get; private set; }

        public override string ToString() => Prefix + "=" + Url;
    }

    /// <summary>A named XPath select (dataset); selects reach it as ${name}.</summary>
    public partial class XPathDataset : DatasetBase
    {
        public XPathDataset()
        {
        }

        public XPathDataset(string name, string select)
        {
            Name = name;
            Select = select;
        }

        /// <summary>Read the dataset as DatasetBase.ToXml writes it.</summary>
        public XPathDataset(XmlElement element)
        {
            Name = element.GetAttribute("name");
            if (element.HasAttribute("description"))
                Description = element.GetAttribute("description");
            Select = (element.SelectSingleNode("./select") ?? element.Attributes["select"])?.InnerText;
            SelectCount = element.SelectSingleNode("./select-count")?.InnerText;
            SelectCheck = element.SelectSingleNode("./select-check")?.InnerText;
            SelectAllFormat = element.SelectSingleNode("./select-all-format")?.InnerText;
        }
    }

    /// <summary>A field of an XPath dataset; its metadata's SubSelect is the select relative to the row.</summary>
    public partial class XPathDatasetField : DatasetField
    {
        public XPathDatasetField(DatasetBase parent, MetaDataElement metadata, bool primaryKey) : base(parent, metadata, primaryKey)
        {
        }
    }

    /// <summary>The XML document a connection string's Url names, and XPath (1.0, or 2.0) over it.</summary>
    public partial class XPathDataSource : DataSourceProvider
    {
        private readonly string connectionString;
        private readonly string schemaConnectionString;
        private XPathNavigator document;
        private XmlNamespaceManager namespaces;

        public XPathDataSource(string connectionString, string schemaConnectionString, bool xpath2)
        {
            this.connectionString = connectionString != null && !connectionString.Contains("=") ? CS.updateConnectionStringProperty("", "Url", connectionString) : connectionString;
            this.schemaConnectionString = string.IsNullOrEmpty(schemaConnectionString) ? null : schemaConnectionString;
            XPath2 = xpath2;
            Datasets = new XPathDataset[0];
        }

        /// <summary>True for XPath 2.0 selects.</summary>
        public bool XPath2 { get; private set; }

        public XPathDataset[] Datasets { get; set; }

        /// <summary>The document (read on first use), validated against the schema when one is given.</summary>
        public XPathNavigator Document
        {
            get
            {
                if (document != null)
                    return document;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                bool preserve = string.Equals(CS.getConnectionStringProperty(connectionString, "PreserveWhitespace"), "true", StringComparison.OrdinalIgnoreCase);
                settings.IgnoreWhitespace = !preserve;
                if (schemaConnectionString != null)
                    using (var schema = FullAccessProviderFactory.GetAccessProvider(schemaConnectionString).readImport(schemaConnectionString, null))
                    {
                        settings.Schemas.Add(XmlSchema.Read(schema.GetResponseStream(), null));
                        settings.ValidationType = ValidationType.Schema;
                    }
                using (var data = FullAccessProviderFactory.GetAccessProvider(connectionString).readImport(connectionString, null))
                using (var reader = XmlReader.Create(data.GetResponseStream(), settings))
                    document = new XPathDocument(reader, preserve ? XmlSpace.Preserve : XmlSpace.Default).CreateNavigator();
                return document;
            }
        }

        /// <summary>The prefixes of the document's namespaces, a default namespace as "NS" (then "NS1"...), as the data tree names them.</summary>
        public XmlNamespaceManager Namespaces
        {
            get
            {
                if (namespaces != null)
                    return namespaces;
                namespaces = new XmlNamespaceManager(Document.NameTable);
                var byUrl = new Dictionary<string, string>();
                var it = Document.Select("//namespace::*[name() != 'xml']");
                while (it.MoveNext())
                {
                    string url = it.Current.Value, prefix = it.Current.LocalName;
                    if (byUrl.ContainsKey(url))
                        continue;
                    if (prefix.Length == 0)
                        prefix = "NS";
                    while (byUrl.ContainsValue(prefix))
                    {
                        int off = prefix.Length;
                        while (off > 0 && char.IsDigit(prefix[off - 1]))
                            off--;
                        prefix = off == prefix.Length ? prefix + "1" : prefix.Substring(0, off) + (int.Parse(prefix.Substring(off)) + 1);
                    }
                    byUrl.Add(url, prefix);
                    namespaces.AddNamespace(prefix, url);
                }
                return namespaces;
            }
        }

        public override DataSourceNode getRootNode() => new XPathDataSourceNode(this, Document, null);

        /// <summary>Evaluate the select on the node: a node set gives XPathNavigator[], else the value.</summary>
        public object Evaluate(XPathNavigator context, string select)
        {
            object ret;
            if (XPath2)
            {
                ret = context.XPath2Evaluate(select, Namespaces);
                if (ret is XPath2NodeIterator seq)
                {
                    var items = new List<object>();
                    foreach (XPathItem item in seq)
                        items.Add(item.IsNode ? (object)((XPathNavigator)item).Clone() : item.TypedValue);
                    if (items.All(item => item is XPathNavigator))
                        return items.Cast<XPathNavigator>().ToArray();
                    return items.Count == 1 ? items[0] : items.ToArray();
                }
                return ret is XPathItem one ? (one.IsNode ? new[] { (XPathNavigator)one } : one.TypedValue) : ret;
            }
            XPathExpression expr = XPathExpression.Compile(select, Namespaces);
            ret = context.Evaluate(expr);
            if (ret is XPathNodeIterator it)
            {
                var nodes = new List<XPathNavigator>();
                while (it.MoveNext())
                    nodes.Add(it.Current.Clone());
                return nodes.ToArray();
            }
            return ret;
        }

        /// <summary>The select with ${name} put in: datasets by their select, rows of the stack by their path, variables by their value.</summary>
        public string AdjustSelect(string select, IList<DataSourceNode> stack)
        {
            if (string.IsNullOrEmpty(select) || !select.Contains("${"))
                return select;
            var sb = new StringBuilder();
            int pos = 0;
            for (int start; (start = select.IndexOf("${", pos, StringComparison.Ordinal)) >= 0;)
            {
                int end = select.IndexOf('}', start);
                if (end < 0)
                    break;
                sb.Append(select, pos, start - pos);
                string name = select.Substring(start + 2, end - start - 2);
                sb.Append(Lookup(name, stack) ?? select.Substring(start, end - start + 1));
                pos = end + 1;
            }
            return sb.Append(select.Substring(pos)).ToString();
        }

        private string Lookup(string name, IList<DataSourceNode> stack)
        {
            if (stack != null)
                for (int i = stack.Count - 1; i >= 0; i--)
                    if (stack[i] is XPathDataSourceNode row && row.getDataSourceProvider() == this && row.Var == name)
                        return PathOf(row.Navigator);
            var ds = Datasets?.FirstOrDefault(d => d.Name == name);
            if (ds != null)
                return AdjustSelect(ds.Select, stack);
            if (Map != null && Map.TryGetValue(name, out object value))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return null;
        }

        /// <summary>The absolute path of a node, as /a[1]/b[2]/@c.</summary>
        public string PathOf(XPathNavigator node)
        {
            var parts = new List<string>();
            var nav = node.Clone();
            while (nav.NodeType != XPathNodeType.Root)
            {
                if (nav.NodeType == XPathNodeType.Attribute)
                    parts.Add("@" + QName(nav));
                else if (nav.NodeType == XPathNodeType.Element)
                {
                    int index = 1;
                    var sib = nav.Clone();
                    while (sib.MoveToPrevious())
                        if (sib.NodeType == XPathNodeType.Element && sib.LocalName == nav.LocalName && sib.NamespaceURI == nav.NamespaceURI)
                            index++;
                    parts.Add(QName(nav) + "[" + index + "]");
                }
                else
                    parts.Add("node()");
                if (!nav.MoveToParent())
                    break;
            }
            parts.Reverse();
            return "/" + string.Join("/", parts);
        }

        /// <summary>The name of the node with the prefix the selects use.</summary>
        public string QName(XPathNavigator nav)
        {
            if (string.IsNullOrEmpty(nav.NamespaceURI))
                return nav.LocalName;
            string prefix = Namespaces.LookupPrefix(nav.NamespaceURI);
            return string.IsNullOrEmpty(prefix) ? nav.LocalName : prefix + ":" + nav.LocalName;
        }

        /// <summary>The value of a node: typed by its schema when validated, else its text.</summary>
        public static object GetNativeValue(XPathNavigator nav)
        {
            if (nav == null)
                return null;
            if (nav.SchemaInfo != null && nav.SchemaInfo.SchemaType != null && nav.SchemaInfo.SchemaType.Datatype != null)
                return nav.TypedValue;
            return nav.Value;
        }

        public void Close()
        {
            document = null;
            namespaces = null;
        }
    }

    /// <summary>A node of an XML document (the root, or a row of a forEach) that tags are evaluated on.</summary>
    public partial class XPathDataSourceNode : DataSourceNode
    {
        private const int MaxDepth = 12, MaxRows = 100;
        private readonly XPathDataSource source;
        private readonly BaseTag tag;

        public XPathDataSourceNode(XPathDataSource source, XPathNavigator navigator, BaseTag tag) : base(source)
        {
            this.source = source;
            Navigator = navigator;
            this.tag = tag;
        }

        public XPathNavigator Navigator { get; private set; }

        /// <summary>The var of the forEach whose row this is; null for the root.</summary>
        public string Var => tag?.getAttribute("var");

        private XPathNavigator Context(IList<DataSourceNode> stack)
        {
            if (stack != null)
                for (int i = stack.Count - 1; i >= 0; i--)
                    if (stack[i] is XPathDataSourceNode row && row.source == source)
                        return row.Navigator;
            return Navigator;
        }

        private object Eval(BaseTag tagOn, IList<DataSourceNode> stack)
        {
            string select = source.AdjustSelect(tagOn.getNode(), stack);
            return string.IsNullOrEmpty(select) ? null : source.Evaluate(Context(stack), select);
        }

        private XPathNavigator[] Nodes(BaseTag tagOn, IList<DataSourceNode> stack)
        {
            object ret = Eval(tagOn, stack);
            return ret as XPathNavigator[] ?? new XPathNavigator[0];
        }

        public override string AdjustSelect(string select, IList<DataSourceNode> stack) => source.AdjustSelect(select, stack);

        public override object GetForEach(ForEachTag tagOn, IList<DataSourceNode> stack) => Nodes(tagOn, stack);

        public override object GetQuery(BaseTag tagOn, IList<DataSourceNode> stack) => Eval(tagOn, stack);

        public override object GetSet(SetTag tagOn, IList<DataSourceNode> stack) => Eval(tagOn, stack);

        public override DataSourceIterator iterator(BaseTag tagOn, DataSourceNode[] stack) =>
            keepIterator(new DataSourceIterator(tagOn, Nodes(tagOn, stack).Select(nav => (DataSourceNode)new XPathDataSourceNode(source, nav, tagOn)).ToList()));

        public override object getOut(OutTag tagOn, DataSourceNode[] stack, java.util.Locale locale, object context) => Value(Eval(tagOn, stack));

        public override bool isIf(IfTag tagOn, DataSourceNode[] stack, object context) => Truth(Eval(tagOn, stack));

        private static object Value(object ret)
        {
            if (ret is XPathNavigator[] nodes)
                return nodes.Length == 0 ? null : XPathDataSource.GetNativeValue(nodes[0]);
            return ret;
        }

        private static bool Truth(object ret)
        {
            switch (ret)
            {
                case null: return false;
                case bool b: return b;
                case XPathNavigator[] nodes: return nodes.Length > 0;
                case double d: return d != 0 && !double.IsNaN(d);
                case string s: return s.Length > 0;
                default: return true;
            }
        }

        /// <summary>What the tag's select reaches: one element for the nodes selected, with the attributes and elements under them.</summary>
        public override IList<MetaDataElement> GetMetaData(BaseTag tagOn, int graph, IList<DataSourceNode> stack)
        {
            string select = source.AdjustSelect(tagOn.getNode(), stack);
            var nodes = Nodes(tagOn, stack).Take(MaxRows).ToList();
            var ret = new List<MetaDataElement>();
            if (nodes.Count == 0)
                return ret;
            ret.Add(Describe(nodes, select, "", 0));
            return ret;
        }

        private MetaDataElement Describe(List<XPathNavigator> nodes, string select, string subSelect, int depth)
        {
            XPathNavigator first = nodes[0];
            bool isAttr = first.NodeType == XPathNodeType.Attribute;
            var children = new List<XPathNavigator>();
            foreach (var node in nodes)
            {
                var child = node.Clone();
                if (child.MoveToFirstAttribute())
                    do children.Add(child.Clone()); while (child.MoveToNextAttribute());
                child = node.Clone();
                if (child.MoveToFirstChild())
                    do
                        if (child.NodeType == XPathNodeType.Element)
                            children.Add(child.Clone());
                    while (child.MoveToNext());
            }
            bool leaf = children.Count == 0;
            var meta = new MetaDataElement(source.QName(first), select, select, null,
                leaf ? GuessType(nodes) : DbType.Object, isAttr ? MetaDataElement.NODE_TYPE.ATTRIBUTE : MetaDataElement.NODE_TYPE.ELEMENT)
            { SubSelect = subSelect.Length == 0 ? "." : subSelect };
            if (depth >= MaxDepth)
                return meta;
            foreach (var group in children.GroupBy(c => (c.NodeType == XPathNodeType.Attribute ? "@" : "") + source.QName(c)))
            {
                string step = group.Key;
                meta.Children.Add(Describe(group.Take(MaxRows).ToList(), select.TrimEnd('/') + "/" + step,
                    subSelect.Length == 0 ? step : subSelect + "/" + step, depth + 1));
            }
            return meta;
        }

        private static DbType GuessType(List<XPathNavigator> nodes)
        {
            var values = nodes.Select(n => n.Value.Trim()).Where(v => v.Length > 0).ToList();
            if (values.Count == 0)
                return DbType.String;
            if (values.All(v => long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)))
                return DbType.Int64;
            if (values.All(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                return DbType.Double;
            if (values.All(v => v == "true" || v == "false"))
                return DbType.Boolean;
            if (values.All(v => v.Length >= 10 && DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _)))
                return DbType.DateTime;
            return DbType.String;
        }
    }

    /// <summary>An XML data source (XPath 1.0) handed to the engine.</summary>
    public partial class XmlDataSourceImpl : IReportDataSource, IDisposable
    {
        private readonly XPathDataSource provider;

        public XmlDataSourceImpl(string connectionString) : this(connectionString, (string)null) { }

        public XmlDataSourceImpl(string connectionString, string schemaConnectionString)
        {
            provider = new XPathDataSource(connectionString, schemaConnectionString, false);
        }

        public XPathDataset[] Datasets { get => provider.Datasets; set => provider.Datasets = value ?? new XPathDataset[0]; }

        public DataSourceProvider Datasource => provider;

        public IDictionary<string, object> Map { get => provider.Map; set => provider.Map = value; }

        public void Close() => provider.Close();

        public void Dispose() => Close();
    }

    /// <summary>An XML data source (XPath 2.0) handed to the engine.</summary>
    public partial class SaxonDataSourceImpl : IReportDataSource, IDisposable
    {
        private readonly XPathDataSource provider;

        public SaxonDataSourceImpl(string connectionString) : this(connectionString, (string)null) { }

        public SaxonDataSourceImpl(string connectionString, string schemaConnectionString)
        {
            provider = new XPathDataSource(connectionString, schemaConnectionString, true);
            // read now, so that a connection that fails is known when the source is made
            provider.Document.MoveToRoot();
        }

        public XPathDataset[] Datasets { get => provider.Datasets; set => provider.Datasets = value ?? new XPathDataset[0]; }

        public DataSourceProvider Datasource => provider;

        public IDictionary<string, object> Map { get => provider.Map; set => provider.Map = value; }

        public void Close() => provider.Close();

        public void Dispose() => Close();
    }
}
