/*
 * Tests XML data sources that use XPath 1.0 (DotNetXmlDataSourceInfo) and XPath 2.0
 * (SaxonDataSourceInfo) over files written into a new folder for each test instance, plus one run
 * against a small local HTTP server that asks for Basic credentials. The Xsd schema and the Orders
 * sample are the shared fixture; Write, XmlPath and XsdPath write them to disk each time they are
 * used. The tests cover saving and reading back with relative paths, connection checks with schema
 * validation, node trees built from a schema or from a sample, the MaxNodes cap, trees kept in a
 * template, query validation, and generated selects run in both engines. They also cover the XPath
 * parser, reference helpers and function catalogue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.schedule;
using Obteren.Core.Data.parser.antlrwrappers;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using Xunit;
using SCHEMA = ElraNo.net.obteren.arrow.datasource.xml.XmlDataSourceInfo.SCHEMA;

namespace ElraNo.Tests
{
    /// <summary>XML data sources (XPath 1.0 and 2.0) over files the tests write, and once over HTTP.</summary>
    public class XmlDataSourceTests
    {
        /// <summary>
        /// The schema declares root holding any number of order elements of OrderType: customer
        /// text, qty int, an optional note and a required int id attribute. The documentation texts
        /// become node descriptions.
        /// </summary>
        private const string Xsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:element name='root'>
    <xs:annotation><xs:documentation>All the orders</xs:documentation></xs:annotation>
    <xs:complexType><xs:sequence><xs:element name='order' type='OrderType' maxOccurs='unbounded'/></xs:sequence></xs:complexType>
  </xs:element>
  <xs:complexType name='OrderType'>
    <xs:sequence>
      <xs:element name='customer' type='xs:string'><xs:annotation><xs:documentation>Who ordered</xs:documentation></xs:annotation></xs:element>
      <xs:element name='qty' type='xs:int'/>
      <xs:element name='note' type='xs:string' minOccurs='0'/>
    </xs:sequence>
    <xs:attribute name='id' type='xs:int' use='required'/>
  </xs:complexType>
</xs:schema>";

        /// <summary>
        /// Three orders with ids 1 to 3 (Ann, Bob and Cy) and no note element, so a note node can
        /// only come from the schema.
        /// </summary>
        private const string Orders = "<order id='1'><customer>Ann</customer><qty>3</qty></order>"
                                      + "<order id='2'><customer>Bob</customer><qty>5</qty></order>"
                                      + "<order id='3'><customer>Cy</customer><qty>7</qty></order>";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = TestSettings.NewFolder();

        /// <summary>
        /// Overwrites any file of the same name and returns the full path.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Reading this property writes the schema file again each time.
        /// </summary>
        private string XsdPath => Write("orders.xsd", Xsd);

        /// <summary>
        /// rootAttrs is pasted straight after "&lt;root", so it must begin with a space.
        /// </summary>
        private string XmlPath(string body = Orders, string rootAttrs = "") => Write("orders.xml", "<root" + rootAttrs + ">" + body + "</root>");

        /// <summary>
        /// Enumerates the node and its descendants in pre-order, parents before children.
        /// </summary>
        private static IEnumerable<BaseNode> All(BaseNode node) => new[] { node }.Concat(node.Children.SelectMany(All));

        /// <summary>
        /// The first node in pre-order with that exact select wins; First throws if none matches.
        /// </summary>
        private static BaseNode Find(BaseNode root, string select) => All(root).First(n => n.Select == select);

        /// <summary>Name, select and description of every node, indented by depth.</summary>
        private static string Dump(BaseNode node, int depth = 0) =>
            new string(' ', depth) + node.GetType().Name + " " + node.Text + " " + node.Select + " " + node.Description + "\n"
            + string.Concat(node.Children.Select(c => Dump(c, depth + 1)));

        /// <summary>
        /// Wraps whatever write emits in a "datasource" element and parses it back, so attributes
        /// can be read and the element handed to a factory.
        /// </summary>
        private static XmlElement Save(Action<XmlWriter> write)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb))
            {
                w.WriteStartElement("datasource");
                write(w);
                w.WriteEndElement();
            }
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            return doc.DocumentElement;
        }

        [Fact]
        public void DefineAndKeep_ReadsBackThroughTheFactoryWithRelativePaths()
        {
            // The connection string carries the URL and the credentials; the schema is given by
            // URL, with the XSD path as a separate argument.
            var info = new DotNetXmlDataSourceInfo("Url=" + XmlPath() + ";Username=ann;Password=secret;", SCHEMA.url, XsdPath);
            info.AddDataset(new XPathDataset("orders", "/root/order"));
            // Saving with dir as the base makes the paths relative to that folder.
            XmlElement saved = Save(w => info.ToXml(w, dir, false));

            // Only the file name is kept, and the credentials follow it in the same string.
            Assert.StartsWith("Url=orders.xml;", saved.GetAttribute("connection-string"));
            Assert.Equal("URL", saved.GetAttribute("schema"));
            // The factory is found by the unique name the data source reports, so reading back
            // gives the same class.
            var back = (XmlDataSourceInfo)DataProviderFactory.GetFactory(info.Factory.UniqueName).CreateDatasourceFromXml(saved, dir);
            Assert.IsType<DotNetXmlDataSourceInfo>(back);
            Assert.Equal("XML (XPath 1.0)", back.VendorName);
            // Reading with the same dir turns the relative paths back into full paths in that
            // folder.
            Assert.Equal(Path.Combine(dir, "orders.xml"), back.Url);
            Assert.Equal(SCHEMA.url, back.Schema);
            Assert.Equal(Path.Combine(dir, "orders.xsd"), back.SchemaUrl);
            Assert.Equal("ann", back.Credentials.Username);
            Assert.Equal("secret", back.Credentials.Password);
            Assert.Equal("/root/order", back.Datasets.Single(d => d.Name == "orders").Select);

            // The XPath 2.0 source in xsi mode must come back as a SaxonDataSourceInfo with that
            // mode.
            var saxon = new SaxonDataSourceInfo(XmlPath(), SCHEMA.xsi, null);
            var saxonBack = (XmlDataSourceInfo)DataProviderFactory.GetFactory(saxon.Factory.UniqueName)
                .CreateDatasourceFromXml(Save(w => saxon.ToXml(w, dir, false)), dir);
            Assert.IsType<SaxonDataSourceInfo>(saxonBack);
            Assert.Equal("XML (XPath 2.0)", saxonBack.VendorName);
            Assert.Equal(SCHEMA.xsi, saxonBack.Schema);
            Assert.Equal(Path.Combine(dir, "orders.xml"), saxonBack.Url);
        }

        [Fact]
        public void CanConnect_TrueForGoodData_FalseWithReasonForMissingBadOrInvalid()
        {
            // xsi.xml names its schema by an absolute file URI.
            string xsdUri = new Uri(XsdPath).AbsoluteUri;
            string good = XmlPath();
            Assert.True(new DotNetXmlDataSourceInfo(good, SCHEMA.url, XsdPath).CanConnect(null));

            // In order: a missing file, malformed XML, a value that fails an inline schema, a
            // value that fails the schema named by xsi, an order lacking its required id
            // attribute, and the same file checked by the XPath 2.0 engine.
            var cases = new List<XmlDataSourceInfo>
            {
                new DotNetXmlDataSourceInfo(Path.Combine(dir, "missing.xml"), SCHEMA.none, null),
                new DotNetXmlDataSourceInfo(Write("bad.xml", "<root><order></root>"), SCHEMA.none, null),
                // inline schema: qty must be an int
                new DotNetXmlDataSourceInfo(Write("inline.xml", "<root><xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:q' "
                    + "elementFormDefault='qualified'><xs:element name='qty' type='xs:int'/></xs:schema><qty xmlns='urn:q'>many</qty></root>"), SCHEMA.none, null),
                new DotNetXmlDataSourceInfo(Write("xsi.xml", "<root xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='"
                    + xsdUri + "'><order id='1'><customer>Ann</customer><qty>many</qty></order></root>"), SCHEMA.xsi, null),
                new DotNetXmlDataSourceInfo(Write("url.xml", "<root><order><customer>Ann</customer><qty>3</qty></order></root>"), SCHEMA.url, XsdPath),
                new SaxonDataSourceInfo(Path.Combine(dir, "url.xml"), SCHEMA.url, XsdPath),
            };
            foreach (var info in cases)
            {
                // Each case must fail and leave an Error; info.Url is the message shown if one
                // connects.
                Assert.False(info.CanConnect(null), info.Url);
                Assert.NotNull(info.Error);
            }
            // The reason names the file, or the value or attribute at fault.
            Assert.Contains("missing.xml", cases[0].Error.ToString());
            Assert.Contains("many", cases[2].Error.Message);
            Assert.Contains("many", cases[3].Error.Message);
            Assert.Contains("id", cases[4].Error.Message);
            // The XPath 2.0 engine connects to the good file when no schema is checked.
            Assert.True(new SaxonDataSourceInfo(good, SCHEMA.none, null).CanConnect(null));
        }

        [Fact]
        public void CanConnect_XsiModeFindsTheSchemaBesideTheDocument()
        {
            // The schema location is relative, so it is resolved beside the document.
            string xml = XmlPath(Orders, " xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='orders.xsd'");
            Write("orders.xsd", Xsd);
            var info = new DotNetXmlDataSourceInfo(xml, SCHEMA.xsi, null);
            Assert.True(info.CanConnect(null), info.Error?.Message);
        }

        [Fact]
        public void BuildNodes_FromSchemaWithDocumentationAndTypes()
        {
            // The tree is built from the XSD, not from the sample.
            var info = new DotNetXmlDataSourceInfo(XmlPath(), SCHEMA.url, XsdPath);
            BaseNode root = info.BuildNodes(null);

            // With no datasets, the root has one child for the document element.
            BaseNode dom = root.Children.Single();
            Assert.Equal("/root", dom.Select);
            Assert.Equal("All the orders", dom.Description);
            Assert.Equal("Who ordered", Find(root, "/root/order/customer").Description);
            // note is in the schema only
            Assert.NotNull(Find(root, "/root/order/note"));
            // Attributes are built as XmlAttributeNode, and their select is written with "@".
            Assert.IsType<XmlAttributeNode>(Find(root, "/root/order/@id"));
            // qty's xs:int type becomes the Int32 "Db Type" property.
            Assert.Equal("Int32", Find(root, "/root/order/qty").Properties["Db Type"]);
            Assert.Equal("OrderType", ((ComplexElementNode)((XmlDatabase)root).ComplexTypes.Single()).TypeName);
            // a copy holds copies of the children and theirs, each under its own copied parent
            var copy = new ElementNode(root, (ElementNode)dom);
            Assert.Equal("Who ordered", Find(copy, "/root/order/customer").Description);
            Assert.IsType<XmlAttributeNode>(Find(copy, "/root/order/@id"));
            // Instantiating OrderType under the order node gives a new node whose children all
            // point to it as parent.
            BaseNode order = ((ComplexElementNode)((XmlDatabase)root).ComplexTypes.Single()).InstantiateComplexType(Find(root, "/root/order"));
            Assert.All(order.Children, c => Assert.Same(order, c.Parent));
        }

        [Fact]
        public void BuildNodes_XsiModeReadsTheSchemaTheDocumentNames()
        {
            // The document names orders.xsd beside itself; that schema is the only source for
            // note.
            string xml = XmlPath(Orders, " xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='orders.xsd'");
            Write("orders.xsd", Xsd);
            BaseNode root = new DotNetXmlDataSourceInfo(xml, SCHEMA.xsi, null).BuildNodes(null);

            Assert.Contains(All(root), n => n.Select == "/root/order/note");
        }

        [Fact]
        public void BuildNodes_FromSampleMergesSiblingsAndListsDatasets()
        {
            // The two orders carry different children and attributes; total is a sibling of order.
            string xml = XmlPath("<order id='1'><customer>Ann</customer></order><order id='2' rush='yes'><qty>5</qty></order><total>8</total>");
            var info = new DotNetXmlDataSourceInfo(xml, SCHEMA.none, null);
            info.AddDataset(new XPathDataset("orders", "/root/order"));
            BaseNode root = info.BuildNodes(null);

            var roots = root.Children.ToList();
            // With a dataset defined, the datasets node comes first and the document tree second.
            Assert.Equal(2, roots.Count);
            BaseNode dom = roots[1];
            Assert.Equal(new[] { "order", "total" }, dom.Children.Select(n => n.Text));
            // The two order elements are merged into one node: attributes first, then child
            // elements in the order met.
            Assert.Equal(new[] { "/root/order/@id", "/root/order/@rush", "/root/order/customer", "/root/order/qty" },
                dom.Children.First().Children.Select(n => n.Select));
            BaseNode dataset = roots[0].Children.Single();
            Assert.Equal("orders", dataset.Text);
            // The dataset's subtree shows rush, which occurs on only the second order.
            Assert.Contains(All(dataset), n => n.Text == "rush");
        }

        [Fact]
        public void BuildNodes_MaxNodesGivesAnErrorNodeInTheMergedElement()
        {
            int max = BaseNode.MaxNodes;
            // x and its attributes take all but two nodes; the second <a> is merged into the first and passes the cap
            var attrs = new StringBuilder();
            // With a MaxNodes of 100, for example, this writes attributes a0 to a97.
            for (int i = 0; i < max - 2; i++)
                attrs.Append(" a").Append(i).Append("='1'");
            BaseNode root = new DotNetXmlDataSourceInfo(XmlPath("<x" + attrs + "/><a/><a><c/></a>"), SCHEMA.none, null).BuildNodes(null);

            BaseNode dom = root.Children.Single();
            // The second a is merged into the first rather than listed again.
            Assert.Equal(new[] { "x", "a" }, dom.Children.Where(n => n is ElementNode).Select(n => n.Text));
            Assert.DoesNotContain(dom.Children, n => n is ErrorNode);
            var a = dom.Children.Single(n => n.Text == "a").Children.ToList();
            Assert.Equal("c", a[0].Text);
            // The cap is reached while merging, so the ErrorNode sits among a's children after c
            // and not at the document level.
            Assert.IsType<ErrorNode>(a[1]);
        }

        [Fact]
        public void TreeKeptInTemplate_ReadsBackTheSameTree()
        {
            // A document with namespace prefixes, checked beside the schema-based tree.
            string xml = Write("ns.xml", "<root><p:order xmlns:p='urn:p' id='1'><p:qty>3</p:qty></p:order></root>");
            var info = new DotNetXmlDataSourceInfo(XmlPath(), SCHEMA.url, XsdPath);
            foreach (var src in new[] { info, new DotNetXmlDataSourceInfo(xml, SCHEMA.none, null) })
            {
                BaseNode root = src.BuildNodes(null);
                // Only the tree is saved, not the data source.
                XmlElement saved = Save(w => root.ToXml(w));
                BaseNode back = src.Factory.CreateBaseNodeFromXml(saved, src);
                // Dump compares type, text, select and description at every depth.
                Assert.Equal(Dump(root), Dump(back));
            }
        }

        [Fact]
        public void QueryLanguage_ReportsNamesTheTreeLacks()
        {
            var info = new DotNetXmlDataSourceInfo(XmlPath(), SCHEMA.none, null);
            // Validation checks names against the tree built here.
            info.BuildNodes(null);

            var language = (XPathV1Language)info.QueryLanguage();
            // Predicates, functions, axes and arithmetic over known names produce no errors.
            Assert.Empty(language.Parse("/root/order[@id = 2 and qty > 1]/customer").ValidationErrors);
            Assert.Empty(language.Parse("count(//order[position() <= 2]) div sum(child::root/order/qty) * 2").ValidationErrors);
            var bad = language.Parse("/root/order[@code = 'qty']/price | //attribute::kind");
            // Unknown names are reported once each, and 'qty' inside a string literal is not taken
            // as a name.
            Assert.Equal(new[] { "code", "kind", "price" }, bad.ValidationErrors.Select(e => e.ToString()).OrderBy(s => s));
        }

        [Fact]
        public void Selects_ForVariablesAndCharts()
        {
            var info = new DotNetXmlDataSourceInfo(XmlPath(), SCHEMA.none, null);
            var dataset = new XPathDataset("orders", "/root/order");
            // SubSelect is each field's path relative to the dataset's node.
            var id = new MetaDataElement("id", "/root/order/@id", null, null, DbType.Int32, MetaDataElement.NODE_TYPE.ATTRIBUTE) { SubSelect = "@id" };
            var qty = new MetaDataElement("qty", "/root/order/qty", null, null, DbType.Int32, MetaDataElement.NODE_TYPE.ELEMENT) { SubSelect = "qty" };
            dataset.Fields.Add(new XPathDatasetField(dataset, qty, false));
            // The field added with true (id) is the one SelectItem compares with the variable.
            dataset.Fields.Add(new XPathDatasetField(dataset, id, true));
            var v = new TemplateVar { Name = "pick", Dataset = dataset };

            string item = info.SelectItem(v);
            // The item select puts the variable as ${pick} into a predicate on the dataset's
            // select.
            Assert.Equal("/root/order[@id = ${pick}]", item);
            Assert.Equal("count(/root/order)", info.SelectCount(v));
            Assert.Equal("/root/order[position() <= 2]", info.SelectTopN("/root/order", 2));
            // A leading slash is absolute, a bare path relative to the context, and blank text
            // empty.
            Assert.Equal(DataSourceUtils.QUERY_MODE.ABSOLUTE, info.GetQueryMode("/root/order", null));
            Assert.Equal(DataSourceUtils.QUERY_MODE.RELATIVE, info.GetQueryMode("qty", null));
            Assert.Equal(DataSourceUtils.QUERY_MODE.EMPTY, info.GetQueryMode(" ", null));

            // the selects run on the data, in XPath 1.0 and 2.0
            foreach (XmlDataSourceInfo on in new XmlDataSourceInfo[] { info, new SaxonDataSourceInfo(info.Url, SCHEMA.none, null) })
            {
                var source = (XPathDataSource)on.EngineDataSource.Datasource;
                // Map holds pick = 2, which AdjustSelect puts into the select.
                source.Map = new Dictionary<string, object> { ["pick"] = 2 };
                var picked = (XPathNavigator[])source.Evaluate(source.Document, source.AdjustSelect(on.SelectItem(v), null));
                // The order with id 2 is Bob's.
                Assert.Equal("Bob", picked.Single().SelectSingleNode("customer").Value);
                // count over all three orders; the result is converted because the engines may
                // give different numeric types.
                Assert.Equal(3, Convert.ToInt32(source.Evaluate(source.Document, on.SelectCount(v))));
                Assert.Equal(2, ((XPathNavigator[])source.Evaluate(source.Document, on.SelectTopN("/root/order", 2))).Length);
            }
            var xpath2 = (XPathDataSource)new SaxonDataSourceInfo(info.Url, SCHEMA.none, null).EngineDataSource.Datasource;
            // The for expression is XPath 2.0 only, so it runs on the Saxon engine.
            Assert.Equal("Ann,Bob,Cy", xpath2.Evaluate(xpath2.Document, "string-join(for $o in /root/order return string($o/customer), ',')"));
        }

        [Fact]
        public void XPathHelpers_ParseAndCombineSelects()
        {
            // The select is split into its node path, a group of predicate comparisons, and one
            // item for each order-by key.
            var ops = XPathParser.Parse("/root/order[(@id = '5') and (qty >= 2)] order by qty descending, customer");
            Assert.Equal("/root/order", ((XPathParser.SelectNode)ops[0]).Node);
            var group = (XPathParser.SelectBoolGroup)ops[1];
            Assert.Equal(XPathParser.SelectBoolGroup.BOOL_CODE.AND, group.BoolCode);
            var cmp = group.Operations.Cast<XPathParser.SelectCompare>().ToList();
            Assert.Equal(new[] { "@id", "qty" }, cmp.Select(c => c.Node));
            Assert.Equal(new[] { XPathParser.SelectCompare.OP_CODE.EQUAL, XPathParser.SelectCompare.OP_CODE.GREATER_EQUAL }, cmp.Select(c => c.Operation).ToArray());
            // The quotes around '5' are removed from the compared value.
            Assert.Equal(new[] { "5", "2" }, cmp.Select(c => c.Variable));
            var order = ops.Skip(2).Cast<XPathParser.SelectOrder>().ToList();
            Assert.Equal(new[] { "qty", "customer" }, order.Select(o => o.Node));
            // "descending" gives false; a key without a direction is ascending.
            Assert.Equal(new[] { false, true }, order.Select(o => o.Ascending));

            // A path under the reference's node is written after the reference name and a dot.
            Assert.Equal("${ord.customer/name}", XPathUtilities.SelectUsingReference("ord", "/root/order", "/root/order/customer/name"));
            // A path outside it climbs from the reference with "..".
            Assert.Equal("${ord}/../total", XPathUtilities.SelectUsingReference("ord", "/root/order", "/root/total"));
            // A path unrelated to the reference is returned unchanged.
            Assert.Equal("/item", XPathUtilities.SelectUsingReference("ord", "/root/order", "/item"));
            var defined = new Dictionary<string, string> { ["ord"] = "/root/order" };
            // XPathCombine undoes the rewrite, and its result has no leading slash.
            Assert.Equal("root/order/customer/name", XPathUtilities.XPathCombine(defined, "${ord.customer/name}"));
            Assert.Equal("root/total", XPathUtilities.XPathCombine(defined, "${ord}/../total"));
        }

        [Fact]
        public void XPathFunctions_EveryFunctionOfTheCatalogueIsFound()
        {
            // Names from the catalogue, checked with their full hyphenated spelling.
            string[] names =
            {
                "abs", "avg", "concat", "count", "sum", "timezone-from-date", "timezone-from-dateTime", "timezone-from-time", "tokenize", "trace",
                "translate", "true", "unordered", "upper-case", "year-from-date", "year-from-dateTime", "years-from-yearMonthDuration", "zero-or-one"
            };
            foreach (string name in names)
            {
                // Given position name.Length + 4, GetOffset reports 4: the position minus the
                // name's length.
                var fn = XPathFuncFactory.RetrieveFunc(name, name.Length + 4);
                Assert.True(fn != null, name);
                // The function name may differ in case from the name asked for.
                Assert.Equal(name.ToLowerInvariant(), fn.GetFunc().ToLowerInvariant());
                Assert.Equal(4, fn.GetOffset());
                // Five arguments are accepted whatever the function's own arity, and GetCond then
                // starts with the name and "(".
                fn.ParseFullOp("1, 2, 3, 4, 5");
                Assert.StartsWith(fn.GetFunc() + "(", fn.GetCond());
            }
            // An unknown or null name returns null rather than throwing.
            Assert.Null(XPathFuncFactory.RetrieveFunc("no-such-function", 3));
            Assert.Null(XPathFuncFactory.RetrieveFunc(null, 3));

            var substring = XPathFuncFactory.RetrieveFunc("substring", 9);
            // The argument names come from the catalogue before anything is parsed.
            Assert.Equal(new[] { "String", "Start" }, substring.GetArgsList().Take(2));
            substring.ParseFullOp("customer, 2, 3");
            // After parsing three arguments, the third is named Length.
            Assert.Equal("Length", substring.GetArgsList()[2]);
            // The condition is written with the catalogue's spelling of the name, here
            // capitalised.
            Assert.Equal("Substring(customer, 2, 3)", substring.GetCond());
        }

        [Fact]
        public void XPathFunctions_SequenceFunctionsSplitTheirSequence()
        {
            foreach (string name in new[] { "avg", "boolean", "codepoints-to-string", "count", "distinct-values", "max", "min", "one-or-more", "reverse",
                         "sum", "unordered", "zero-or-one" })
            {
                var fn = XPathFuncFactory.RetrieveFunc(name, 0);
                // A sequence argument in parentheses stays whole as the first argument and is not
                // split at its commas.
                fn.ParseFullOp("(1,2,3)");
                Assert.Equal("(1,2,3)", fn.GetArgs()[0]);
                Assert.Equal((fn.GetFunc() + "((1,2,3))").ToLowerInvariant(), fn.GetCond().ToLowerInvariant());
            }
            foreach (string name in new[] { "indexof", "insert-before", "remove", "string-join", "subsequence" })
            {
                var fn = XPathFuncFactory.RetrieveFunc(name, 0);
                // For functions that also take a position or value, the sequence is the first
                // argument and the text after its closing parenthesis is the second.
                fn.ParseFullOp("(1,2,3), 2");
                Assert.Equal(new[] { "(1,2,3)", "2" }, fn.GetArgs().Take(2));
            }
        }

        [Fact]
        public void OverHttp_SendsTheCredentialsAndBuildsTheTree()
        {
            string body = "<root>" + Orders + "</root>";
            // The server accepts only ann/secret and serves body; disposing it stops the listener.
            using (var server = new BasicAuthServer("ann", "secret", body))
            {
                string url = "http://127.0.0.1:" + server.Port + "/orders.xml";
                var info = new DotNetXmlDataSourceInfo("Url=" + url + ";Username=ann;Password=secret;", SCHEMA.none, null);
                // The right credentials from the connection string are sent, so the file is read
                // and its tree built.
                Assert.True(info.CanConnect(null), info.Error?.ToString());
                Assert.NotNull(Find(info.BuildNodes(null), "/root/order/@id"));

                var wrong = new SaxonDataSourceInfo("Url=" + url + ";Username=ann;Password=guess;", SCHEMA.none, null);
                Assert.False(wrong.CanConnect(null));
                // A wrong password gets a 401 reply, and the error shows the status code.
                Assert.Contains("401", wrong.Error.ToString());
            }
        }

        /// <summary>A one-file HTTP server on 127.0.0.1 that asks for Basic credentials.</summary>
        private sealed class BasicAuthServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Port reads it after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread thread;
            private readonly string expected, body;

            public BasicAuthServer(string user, string password, string body)
            {
                // The exact header value Basic authentication sends: "user:password" in UTF-8,
                // then Base64.
                expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                this.body = body;
                listener.Start();
                // A background thread does not keep the test process alive if Dispose is never
                // called.
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            /// <summary>
            /// Serves one connection at a time: reads the header lines up to the blank line, checks
            /// the Authorization value, sends 200 with the body or 401 with a challenge, then
            /// closes. The loop ends when Stop makes AcceptTcpClient throw.
            /// </summary>
            private void Serve()
            {
                try
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            // A client that never ends its headers cannot block the read for more
                            // than 5 seconds.
                            stream.ReadTimeout = 5000;
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            bool ok = false;
                            for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                                if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                                    ok = line.Substring(14).Trim() == expected;
                            byte[] data = Encoding.UTF8.GetBytes(ok ? body : "denied");
                            // Connection: close and Content-Length tell the client where the reply
                            // ends, since the server closes after each one.
                            string head = (ok ? "HTTP/1.1 200 OK\r\nContent-Type: text/xml" : "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"t\"")
                                          + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n";
                            byte[] h = Encoding.ASCII.GetBytes(head);
                            stream.Write(h, 0, h.Length);
                            stream.Write(data, 0, data.Length);
                        }
                }
                catch (Exception)
                {
                    // stopped
                }
            }

            public void Dispose()
            {
                // Stop ends the blocked accept, which lets Serve return; Join waits at most two
                // seconds.
                listener.Stop();
                thread.Join(2000);
            }
        }
    }
}
