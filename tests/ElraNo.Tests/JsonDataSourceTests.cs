using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.schedule;
using ObterenInterfaces.net.obteren.datasource;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>JSON data sources: keeping the definition, connecting, browsing the tree from a file and a URL, JSONPath selects.</summary>
    public class JsonDataSourceTests
    {
        private const string Shop = "{\"name\":\"Shop\",\"address\":{\"city\":\"Oslo\",\"zip\":\"0150\"}," +
                                    "\"orders\":[{\"id\":1,\"total\":10.5,\"lines\":[{\"sku\":\"a\"}]},{\"id\":2,\"total\":20,\"note\":\"gift\"}]}";

        private static string Write(string dir, string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        private static BaseNode Child(BaseNode node, string text) => node.Children.Single(c => c.Text == text);

        // ---- the job: define, keep, connect, browse and query a JSON file ----

        [Fact]
        public void JsonFile_KeptConnectedBrowsedAndQueried()
        {
            string dir = TestSettings.NewFolder();
            string file = Write(dir, "shop.json", Shop);
            var info = new JsonDataSourceInfo("Url=" + file + ";Encoding=utf-16;");
            Assert.Equal(Encoding.Unicode.WebName, info.JsonEncoding.WebName);

            // kept: ToXml and the factory's FromXml give the same source back (the url relative to the folder it is saved in)
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
            {
                w.WriteStartElement("datasource");
                info.ToXml(w, dir, false);
                w.WriteEndElement();
            }
            var elem = new XmlDocument();
            elem.LoadXml(sb.ToString());
            Assert.DoesNotContain(dir, elem.DocumentElement.GetAttribute("connection-string"));
            var back = (JsonDataSourceInfo)new JsonProviderFactory().CreateDatasourceFromXml(elem.DocumentElement, dir);
            Assert.Equal(Path.GetFullPath(file), Path.GetFullPath(back.Url));
            Assert.Equal(info.JsonEncoding.WebName, back.JsonEncoding.WebName);

            var src = new JsonDataSourceInfo("Url=" + file + ";");
            Assert.True(src.CanConnect(null));
            Assert.Null(src.Error);

            // the tree: JSON / $ / objects, arrays ([*]) and values, properties merged over the array's items
            BaseNode top = src.BuildNodes(null);
            Assert.Equal("JSON", top.Text);
            BaseNode root = top.Children.Single();
            Assert.Equal("$", root.Select);
            Assert.Equal(new[] { "name", "address", "orders" }, root.Children.Select(c => c.Text));
            Assert.Equal("$.name", Child(root, "name").Select);
            Assert.Equal("$.address.city", Child(Child(root, "address"), "city").Select);
            BaseNode orders = Child(root, "orders");
            Assert.Equal("$.orders[*]", orders.Select);
            Assert.Equal(BaseNode.ReportDisplayType.TABULAR, orders.DisplayType);
            Assert.Equal(new[] { "id", "total", "lines", "note" }, orders.Children.Select(c => c.Text));
            Assert.Equal("$.orders[*].lines[*]", Child(orders, "lines").Select);
            Assert.Equal(BaseNode.ReportDisplayType.SINGLE_VALUE, Child(orders, "total").DisplayType);

            // a JSONPath query checked against the tree, then run against the data by the engine's data source
            string sel = string.Concat(JPathParser.Parse("$.orders[*].total").Cast<JPathParser.SelectNode>().Select(n => n.Node));
            Assert.True(new NodeTreeSearcher(top).ContainsNode(n => n.Select == sel));
            Assert.False(new NodeTreeSearcher(top).ContainsNode(n => n.Select == "$.orders[*].price"));
            var engine = src.EngineDataSource.Datasource;
            Assert.Equal(new object[] { 10.5, 20L }, engine.selectRows(null, sel, null).Select(t => ((Newtonsoft.Json.Linq.JValue)t).Value).ToArray());
            Assert.Equal(2, engine.selectRows(null, src.SelectTopN("$.orders[*]", 5), null).Count());
            Assert.Single(engine.selectRows(null, src.SelectTopN("$.orders[*]", 1), null));
        }

        [Fact]
        public void JsonUrl_BrowsedOverHttp_TopLevelArrayUnderItsOwnNode()
        {
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var serve = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var ctx = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath == "/people.json" ? "[{\"first\":\"Ann\"},{\"first\":\"Bo\",\"age\":3}]" : "");
                        ctx.Response.StatusCode = body.Length == 0 ? 404 : 200;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            serve.Start();
            try
            {
                var info = new JsonDataSourceInfo("Url=http://127.0.0.1:" + port + "/people.json;");
                Assert.True(info.CanConnect(null));
                BaseNode root = info.BuildNodes(null).Children.Single();
                BaseNode array = root.Children.Single();
                Assert.Equal(JsonRootObjectNode.ANONYMOUS_ARRAY_DISPLAY_TEXT, array.Text);
                Assert.Equal("$.[*]", array.Select);
                Assert.Equal(new[] { "$.[*].first", "$.[*].age" }, array.Children.Select(c => c.Select));

                // a missing document: no connection, and the reason kept
                var missing = new JsonDataSourceInfo("Url=http://127.0.0.1:" + port + "/none.json;");
                Assert.False(missing.CanConnect(null));
                Assert.IsType<WebException>(missing.Error);
            }
            finally
            {
                listener.Close();
            }
        }

        // ---- JPathParser: nodes, and/or groups, comparisons, order and limit ----

        [Fact]
        public void JPathParser_SplitsNodesFiltersOrderAndLimit()
        {
            Assert.Equal(new[] { "$.orders[*]", ".total" }, JPathParser.Parse("$.orders[*].total").Cast<JPathParser.SelectNode>().Select(n => n.Node));

            var parts = JPathParser.Parse("$.orders[?(@.id == 2 && @.total > 10 || @.note != 'x')].lines");
            Assert.Equal("$.orders", ((JPathParser.SelectNode)parts[0]).Node);
            // a change of operator opens a group inside the one before: id == 2 && (total > 10 || note != 'x')
            var and = (JPathParser.SelectBoolGroup)parts[1];
            Assert.Equal(JPathParser.SelectBoolGroup.BOOL_CODE.AND, and.BoolCode);
            var id = (JPathParser.SelectCompare)and.Operations[0];
            Assert.Equal("id", id.Node);
            Assert.Equal(JPathParser.SelectCompare.OP_CODE.EQUAL, id.Operation);
            Assert.Equal("2", id.Variable);
            var or = (JPathParser.SelectBoolGroup)and.Operations[1];
            Assert.Equal(JPathParser.SelectBoolGroup.BOOL_CODE.OR, or.BoolCode);
            Assert.Equal(JPathParser.SelectCompare.OP_CODE.GREATER, ((JPathParser.SelectCompare)or.Operations[0]).Operation);
            var note = (JPathParser.SelectCompare)or.Operations[1];
            Assert.Equal(JPathParser.SelectCompare.OP_CODE.NOT_EQUAL, note.Operation);
            Assert.Equal("x", note.Variable);
            Assert.Equal(".lines", ((JPathParser.SelectNode)parts.Last()).Node);
            var quoted = (JPathParser.SelectCompare)((JPathParser.SelectBoolGroup)JPathParser.Parse("$.orders[?(@.note == 'a=b')]")[1]).Operations[0];
            Assert.Equal(new object[] { JPathParser.SelectCompare.OP_CODE.EQUAL, "a=b" }, new object[] { quoted.Operation, quoted.Variable });
            var atLeast = (JPathParser.SelectCompare)((JPathParser.SelectBoolGroup)JPathParser.Parse("$.orders[?(@.total >= 10)]")[1]).Operations[0];
            Assert.Equal(new object[] { JPathParser.SelectCompare.OP_CODE.GREATER_EQUAL, "10" }, new object[] { atLeast.Operation, atLeast.Variable });

            var ordered = JPathParser.Parse("$.orders[*].orderby(total, 0).limit(5)");
            var order = ordered.OfType<JPathParser.SelectOrder>().Single();
            Assert.Equal("total", order.Node);
            Assert.False(order.Ascending);
            Assert.Equal(5, ordered.OfType<JPathParser.SelectLimit>().Single().LimitCount);

            Assert.Empty(JPathParser.Parse(""));
            Assert.Equal("=COUNT(x)", ((JPathParser.SelectNode)JPathParser.Parse("=COUNT(x)").Single()).Node);
            Assert.Throws<Exception>(() => JPathParser.Parse("$.a.b[${x"));
        }

        // ---- the selects the designer builds for a variable's dataset ----

        [Fact]
        public void SelectItemCountAndTopN()
        {
            var info = new JsonDataSourceInfo("Url=x.json;");
            var var = new TemplateVar { Name = "OrderId", Dataset = new DatasetBase { Select = "$.orders[*].id" } };
            Assert.Equal("$.orders[*][?(@.id == ${OrderId})].id", info.SelectItem(var));
            Assert.Equal("=COUNT(data(\"$.orders[*].id\"))", info.SelectCount(var));
            Assert.Equal("$.orders[*].limit(10)", info.SelectTopN("$.orders[*]", 10));
            Assert.Equal("$.orders[*].limit(3)", info.SelectTopN("$.orders[*].limit(3)", 10));
        }
    }
}
