/*
 * Tests DataSourceHandlerBase, which takes a template's tags, a data source profile and template
 * variables, replays the tags in its constructor, and then answers Evaluate, EvaluateCount,
 * EvaluateSelectAll and EvaluateRowExists against the data. Replay fills ForEaches, Sets and
 * Queries, each with Ex set when its select failed, and TagStack. It also builds a stack of data
 * nodes where each open loop pushes its current row. Later evaluations run relative to that stack,
 * and AddTagForEvaluate pushes or pops further rows. XML tests use a three-order file that each
 * instance writes, JSON tests write their own file beside it, and SQL tests need the sample
 * database named by TestSettings, with a three-row customers table and an orders table. The static
 * validators and the tree, filter and group-node helpers are checked last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.tags;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.schedule;
using net.obteren.chart;
using net.obteren.tags;
using net.obteren.utils.ado.MySql;
using ObterenInterfaces.net.obteren.datasource;
using Xunit;
using TemplateVariable = net.obteren.api.csharp.TemplateVariable;

namespace ElraNo.Tests
{
    /// <summary>A template's tags replayed against its data source (an XML file the test writes, the MariaDB sample database).</summary>
    public class DataSourceHandlerTests
    {
        /// <summary>
        /// Built from TestSettings so the host and credentials come from test configuration, using
        /// the Uid and Pwd keys.
        /// </summary>
        private static string SqlConn => "Server=" + TestSettings.Host + ";Database=" + TestSettings.Database + ";Uid=" + TestSettings.User + ";Pwd=" + TestSettings.Password;

        private readonly string xmlPath;

        public DataSourceHandlerTests()
        {
            // Each test gets a new folder and file, so a test that deletes the file or writes JSON
            // beside it leaves the others untouched; the file holds three orders with ids 1 to 3
            // and quantities 3, 5 and 7, and only the second has an item element.
            xmlPath = Path.Combine(TestSettings.NewFolder(), "orders.xml");
            File.WriteAllText(xmlPath, "<root><order id='1'><customer>Ann</customer><qty>3</qty></order>"
                + "<order id='2'><customer>Bob</customer><qty>5</qty><item>pen</item></order><order id='3'><customer>Cy</customer><qty>7</qty></order></root>");
        }

        /// <summary>
        /// BaseTag.factory parses each text into a typed tag, so chart text comes back as a
        /// ChartTag that can be cast.
        /// </summary>
        private static BaseTag[] Tags(params string[] texts) => texts.Select(t => BaseTag.factory(t, 0, false)).ToArray();

        /// <summary>
        /// The profile has an empty name; the named-profile test below depends on tags without a
        /// datasource binding to this unnamed profile.
        /// </summary>
        private DataSourceProfile XmlProfile() =>
            new DataSourceProfile(new DotNetXmlDataSourceInfo("Url=" + xmlPath, XmlDataSourceInfo.SCHEMA.none, null), "", null);

        private static DataSourceProfile SqlProfile() => new DataSourceProfile(new AdoDataSourceInfo(new WrMySqlVendor(), SqlConn), "", null);

        [Fact]
        public void XmlHandlerReplaysLoopAndEvaluatesTags()
        {
            // A loop over the orders with var o, and a set whose XPath count() is evaluated at
            // document level.
            var tags = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:set var='n' select='count(/root/order)'/>");
            using (var handler = new DataSourceHandlerBase(tags, XmlProfile(), null))
            {
                // Ex null means the loop's select ran; Meta holds one row element whose children
                // are the order's child element names.
                Assert.Null(handler.ForEaches.Single().Ex);
                Assert.Contains(handler.ForEaches.Single().Meta.Single().Children, m => m.Name == "customer");
                Assert.Null(handler.Sets.Single().Ex);

                // inside the loop an out reads the first row
                Assert.Equal("Ann", handler.Evaluate(Tags("<wr:out select='./customer'/>")[0]).Result);
                // an out on the loop's var lists its value for every row
                Assert.Equal(new[] { "Ann", "Bob", "Cy" }, handler.Evaluate(Tags("<wr:out select='${o}/customer'/>")[0]).Result);
                // For XML the loop's result is the matched nodes and RowCount is -1, whereas the
                // SQL loop below reports its row count.
                var loop = handler.Evaluate(tags[0]);
                Assert.Equal(-1, loop.RowCount);
                Assert.Equal(3, ((XPathNavigator[])loop.Result).Length);
                // XPath count() returns a double, so the set evaluates to 3.0 rather than 3.
                Assert.Equal(3.0, handler.Evaluate(tags[1]).Result);

                Assert.Equal(3, handler.EvaluateCount("/root/order"));
                Assert.Equal(new[] { "Ann", "Bob", "Cy" }, handler.EvaluateSelectAll("/root/order/customer", null).Select(r => r.Single()).ToArray());
                Assert.True(handler.EvaluateRowExists("/root/order[@id=2]"));
                Assert.False(handler.EvaluateRowExists("/root/order[@id=9]"));
                Assert.Contains(handler.GetTagMetaData(Tags("<wr:forEach select='/root/order/qty'/>")[0], 0), m => m.Name == "qty");
                // A malformed XPath yields null metadata rather than an exception.
                Assert.Null(handler.GetTagMetaData(Tags("<wr:forEach select='/root/['/>")[0], 0));

                var chart = (ChartTag)Tags("<wr:chart graph0-select='/root/order'/>")[0];
                ChartDataSet data = handler.GetChartData(chart);
                // A second call with the same tag returns the same instance, so chart data is kept
                // per tag.
                Assert.Same(data, handler.GetChartData(chart));
                PlotPoint[] points = ((ChartSeries)data.graphs()[0].getSeries().next()).getPlotPoints();
                // Point 1 is the second order: its customer and qty, with qty read as the string
                // "5".
                Assert.Equal(new object[] { "Bob", "5" }, new[] { points[1].getObject(0), points[1].getObject(1) });
            }
        }

        [Fact]
        public void TagsWithNoDatasourceUseTheUnnamedProfileWhenANamedOneComesFirst()
        {
            var main = XmlProfile();
            // The named "sub" profile comes first in the collection, yet the loop, which names no
            // datasource, must still bind to main.
            var profiles = new DataSourceProfileCollection { new DataSourceProfile(new DotNetXmlDataSourceInfo("Url=" + xmlPath, XmlDataSourceInfo.SCHEMA.none, null), "sub", null), main };
            using (var handler = new DataSourceHandlerBase(Tags("<wr:forEach select='/root/order' var='o'/>"), main, null, profiles))
            {
                Assert.Null(handler.ForEaches.Single().Ex);
                Assert.Equal("Ann", handler.Evaluate(Tags("<wr:out select='./customer'/>")[0]).Result);
            }
        }

        [Fact]
        public void CaseIsTrueWhenItsValueIsTheOpenSwitchsValue()
        {
            string json = Path.Combine(Path.GetDirectoryName(xmlPath), "people.json");
            File.WriteAllText(json, "{\"people\":[{\"name\":\"Ann\"},{\"name\":\"Bob\"}]}");
            // The XML switch reads the loop var's customer, and the JSON switch reads ${p.name};
            // in both cases the loop sits on its first row, so only a case matching the first name
            // is true.
            var xml = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:switch select='${o}/customer' var='sw'/>");
            var js = Tags("<wr:forEach select='$.people[*]' var='p'/>", "<wr:switch select='${p.name}'/>");
            foreach (var handler in new[] { new DataSourceHandlerBase(xml, XmlProfile(), null),
                new DataSourceHandlerBase(js, new DataSourceProfile(new JsonDataSourceInfo("Url=" + json + ";"), "", null), null) })
                using (handler)
                {
                    Assert.Equal(true, handler.Evaluate(Tags("<wr:case value='Ann'/>")[0]).Result);
                    Assert.Equal(false, handler.Evaluate(Tags("<wr:case value='Bob'/>")[0]).Result);
                }
        }

        [Fact]
        public void JsonHandlerReplaysLoopAndReadsItsRows()
        {
            string json = Path.Combine(Path.GetDirectoryName(xmlPath), "people.json");
            File.WriteAllText(json, "{\"people\":[{\"name\":\"Ann\",\"age\":31},{\"name\":\"Bob\",\"age\":42}]}");
            var tags = Tags("<wr:forEach select='$.people[*]' var='p'/>");
            // a template variable's value reaches the selects
            var who = new TemplateVar { Name = "who", ActiveValue = "Bob" };
            using (var handler = new DataSourceHandlerBase(tags, new DataSourceProfile(new JsonDataSourceInfo("Url=" + json + ";"), "", null), new[] { who }))
            {
                Assert.Equal(new[] { "name", "age" }, handler.ForEaches.Single().Meta.Single().Children.Select(m => m.Name).ToArray());
                Assert.Equal("42", handler.Evaluate(Tags("<wr:out select='$.people[1].age'/>")[0]).Result);
                // ${who} is substituted into the JSONPath filter before it runs, so it selects the
                // second person's age.
                Assert.Equal("42", handler.Evaluate(Tags("<wr:out select=\"$.people[?(@.name == '${who}')].age\"/>")[0]).Result);
                // The JSON loop's result is an array with one element per person.
                Assert.Equal(2, ((Array)handler.Evaluate(tags[0]).Result).Length);
                Assert.Equal(2, handler.EvaluateCount("$.people[*]"));
                Assert.Equal(new object[] { "Ann", "Bob" }, handler.EvaluateSelectAll("$.people[*].name", null).Select(r => r.Single()).ToArray());
                Assert.True(handler.EvaluateRowExists("$.people[?(@.age > 40)]"));
                Assert.False(handler.EvaluateRowExists("$.people[?(@.age > 50)]"));
            }
        }

        [Fact]
        public void PopulateTreeFillsTreeViewWithTheDataSourceNodes()
        {
            var profile = XmlProfile();
            // TestConnection runs before PopulateTree, which reads profile.Root.
            using (var handler = new DataSourceHandlerBase(new BaseTag[0], profile, null))
                handler.TestConnection();
            using (var view = new TreeView())
            {
                DataSourceHandlerBase.PopulateTree(new[] { profile.Root }, view.Nodes, true);
                var all = new List<TreeNode>();
                Action<TreeNodeCollection> walk = null;
                // walk recurses through every level, because element nodes sit under their parents
                // rather than at the top.
                walk = nodes => { foreach (TreeNode n in nodes) { all.Add(n); walk(n.Nodes); } };
                walk(view.Nodes);
                Assert.Contains(all, n => n.Text == "customer");
                Assert.Contains(all, n => n.Text == "order");
            }
            // a source that can no longer be read is reported to the caller
            using (var handler = new DataSourceHandlerBase(new BaseTag[0], XmlProfile(), null))
            {
                // The file is deleted after the handler was built, so TestConnection must read it
                // again and fails; ThrowsAny also accepts derived types such as
                // FileNotFoundException.
                File.Delete(xmlPath);
                Assert.ThrowsAny<IOException>(() => handler.TestConnection());
            }
        }

        [Fact]
        public void EmptyLoopIsReportedAndSelectsUsingItsVarGiveNoRows()
        {
            // The inner loop over ./none matches nothing for every order, and the out and end tag
            // follow it.
            var tags = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:forEach select='./none' var='n'/>",
                "<wr:out select='./x'/>", "<wr:endForEach/>");
            using (var handler = new DataSourceHandlerBase(tags, XmlProfile(), null))
            {
                // the end tag closes the empty loop, which pushed no row, so the outer loop's row stays on the stack
                Assert.Null(handler.ForEaches.Single().Ex);
                // Only the outer loop is kept in ForEaches; the empty inner loop was closed by its
                // end tag.
                Assert.Equal("o", handler.ForEaches.Single().Tag.getAttribute("var"));
                // Selecting through the empty loop's var gives RowCount 0, and the result is text
                // that still contains the unresolved ${n}.
                var res = handler.Evaluate(Tags("<wr:out select='${n}/x'/>")[0]);
                Assert.Equal(0, res.RowCount);
                Assert.Contains("${n}", (string)res.Result);
                // looking for inner rows moved the outer loop on to its last row
                Assert.Equal("Cy", handler.Evaluate(Tags("<wr:out select='./customer'/>")[0]).Result);
            }
        }

        [Fact]
        public void InnerLoopMovesTheOuterLoopToItsFirstRowWithInnerRows()
        {
            // Only the second order has an item, so the outer loop moves to it, and ../customer
            // from the item reads that order's customer.
            var tags = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:forEach select='./item' var='i'/>");
            using (var handler = new DataSourceHandlerBase(tags, XmlProfile(), null))
            {
                Assert.All(handler.ForEaches, f => Assert.Null(f.Ex));
                Assert.Equal("Bob", handler.Evaluate(Tags("<wr:out select='../customer'/>")[0]).Result);
            }
        }

        [Fact]
        public void ReplayDropsClosedPairsAndRecordsOutVarsAndFailedQueries()
        {
            // The forEach is closed at once, and the second set with an empty select follows a set
            // of the same var.
            var tags = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:endForEach/>",
                "<wr:set var='s' select='/root/order[1]/qty'/>", "<wr:set var='s' select=''/>",
                "<wr:out var='first' select='/root/order[1]/customer'/>",
                "<wr:query var='bad' select='/root/['/>", "<wr:query var='q' select='/root/order[qty &gt; 4]'/>");
            using (var handler = new DataSourceHandlerBase(tags, XmlProfile(), null))
            {
                // a loop closed at once and a set undone by an empty set are not replayed
                Assert.Empty(handler.ForEaches);
                // Only the base node remains, since the loop was closed.
                Assert.Single(handler.getDataSourceNodeStack());
                // After replay TagStack holds the out and both queries, in tag order; the forEach,
                // endForEach and set tags are not in it.
                Assert.Equal(new[] { "out", "query", "query" }, handler.TagStack.Select(t => DataSourceTags.TypeName(t.getXmlType())).ToArray());
                // an out with a var is kept as a set of its value
                var set = handler.Sets.Single();
                Assert.Equal("first", set.Tag.getAttribute("var"));
                // The kept set's node is the evaluated value with a leading apostrophe.
                Assert.Equal("'Ann", set.Tag.getNode());
                // Queries keep tag order: the malformed one has Ex set and the valid one does not.
                Assert.NotNull(handler.Queries[0].Ex);
                Assert.Null(handler.Queries[1].Ex);
                Assert.Equal(2, handler.Queries.Length);
            }
        }

        [Fact]
        public void TemplateVariablesReachTheSqlSelectsAsParameters()
        {
            // A string variable whose literal default is the third customer's name.
            var who = new TemplateVar("who", null, false, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.LITERAL, "Cy") }, null, TemplateVariable.CAL_OFFSET.none, null);
            using (var handler = new DataSourceHandlerBase(new BaseTag[0], SqlProfile(), new[] { who }))
            {
                const string select = "select * from customers where name = ${who}";
                // The select matches one row for the default value.
                Assert.True(handler.EvaluateRowExists(select));
                // A value containing quotes and or is matched as a whole name, so no row is found;
                // TemplateVars is assigned again after the change.
                who.ActiveValue = "Zed' or '1' = '1";
                handler.TemplateVars = new[] { who };
                Assert.False(handler.EvaluateRowExists(select));
            }
        }

        [Fact]
        public void AddTagForEvaluatePushesRowsAndSkipsEmptyLoops()
        {
            using (var handler = new DataSourceHandlerBase(new BaseTag[0], XmlProfile(), null))
            {
                var outTag = Tags("<wr:out select='./customer'/>")[0];
                // The loop pushes its first row, the second order, onto the stack, giving two
                // nodes.
                handler.AddTagForEvaluate(Tags("<wr:forEach select='/root/order[2]' var='o'/>")[0]);
                Assert.Equal(2, handler.getDataSourceNodeStack().Length);
                Assert.Equal("Bob", handler.Evaluate(outTag).Result);
                // an empty loop pushes nothing, and its end pops nothing
                handler.AddTagForEvaluate(Tags("<wr:forEach select='./none' var='x'/>")[0]);
                // This end tag closes the empty loop, which pushed nothing, so nothing is popped
                // and the out still reads the second order.
                handler.AddTagForEvaluate(Tags("<wr:endForEach/>")[0]);
                Assert.Equal("Bob", handler.Evaluate(outTag).Result);
                // This end tag closes the order loop, leaving only the base node.
                handler.AddTagForEvaluate(Tags("<wr:endForEach/>")[0]);
                Assert.Single(handler.getDataSourceNodeStack());
            }
        }

        [Fact]
        public void SqlHandlerCountsLoopRowsAndListsAValuePerRow()
        {
            // A SQL loop whose select returns the three customers by id.
            var tags = Tags("<wr:forEach select='select id, name from customers order by id' var='c'/>");
            using (var handler = new DataSourceHandlerBase(tags, SqlProfile(), null))
            {
                Assert.Null(handler.ForEaches.Single().Ex);
                // For SQL, Meta lists the columns directly, whereas XML Meta is one row element
                // with children.
                Assert.Equal(new[] { "id", "name" }, handler.ForEaches.Single().Meta.Select(m => m.Name).ToArray());
                var loop = handler.Evaluate(tags[0]);
                // RowCount is the number of rows, and Result is a DataTable holding them.
                Assert.Equal(3, loop.RowCount);
                Assert.Equal(3, ((DataTable)loop.Result).Rows.Count);
                // an out on the loop's var lists its value for every row
                Assert.Equal(new[] { "Ann", "Bob", "Cy" }, (string[])handler.Evaluate(Tags("<wr:out select='${c.name}'/>")[0]).Result);
                // ${c.id} is the id of the loop's current row, the first customer, who has two
                // orders in the sample data.
                Assert.Equal(2, handler.EvaluateCount("select count(*) from orders where customer_id = ${c.id}"));
                handler.TestConnection();
            }
        }

        [Fact]
        public void VariableValuesAreCheckedAgainstTheSourceFromAConnectionStringAlone()
        {
            // The static validators open the source from its connection string alone, put the
            // value into the select, and return true when a row comes back.
            Assert.True(DataSourceHandlerBase.ValidateVariableXml("", "Url=" + xmlPath, "/root/order[customer = '${who}']", "who", "Bob"));
            Assert.False(DataSourceHandlerBase.ValidateVariableXml("", "Url=" + xmlPath, "/root/order[customer = '${who}']", "who", "Zed"));
            Assert.True(DataSourceHandlerBase.ValidateVariableAdo("", "", SqlConn, "MySql", null, "select * from customers where name = ${who}", "who", "Cy"));
            Assert.False(DataSourceHandlerBase.ValidateVariableAdo("", "", SqlConn, "MySql", null, "select * from customers where name = ${who}", "who", "Zed"));

            // The first select is a count; when it is zero the result is null, otherwise the rows
            // of the second select are returned, one object array per row.
            var allowed = DataSourceHandlerBase.EvaluateSelectAllowedXml("", "Url=" + xmlPath, "count(/root/order)", "/root/order/customer");
            Assert.Equal(new object[] { "Ann", "Bob", "Cy" }, allowed.Select(r => r[0]).ToArray());
            Assert.Null(DataSourceHandlerBase.EvaluateSelectAllowedXml("", "Url=" + xmlPath, "count(/root/none)", "/root/order/customer"));
            allowed = DataSourceHandlerBase.EvaluateSelectAllowedAdo("", "", SqlConn, "MySql", null,
                "select count(*) from customers where city = 'Oslo'", "select name, city from customers where city = 'Oslo' order by id");
            // Each row holds the selected columns in order, and two customers match the city.
            Assert.Equal(new object[] { "Ann", "Oslo" }, allowed[0]);
            Assert.Equal(2, allowed.Length);
        }

        [Fact]
        public void TagNodesAndFiltersShowAsText()
        {
            var tags = Tags("<wr:forEach select='/root/order' var='o'/>", "<wr:query select='/root/order[1]' var='q'/>");
            using (var handler = new DataSourceHandlerBase(tags, XmlProfile(), null))
            {
                // The group node's text is the tag, and each child is named by the loop var with a
                // select of ${var}.
                var each = new ForEachGroupNode(null, handler.Profile.DataSourceInfo, handler.ForEaches);
                Assert.Equal("<wr:forEach/>", each.Text);
                Assert.Equal("o", each.Children.Single().Text);
                Assert.Equal("${o}", each.Children.Single().Select);
                var query = new QueryGroupNode(null, handler.Profile.DataSourceInfo, handler.Queries);
                Assert.Equal("${q}", query.Children.Single().Select);
                // The query child's description includes the query's select.
                Assert.Contains("/root/order[1]", query.Children.Single().Description);
                var vars = new VariableGroupNode(null, handler.Profile.DataSourceInfo, new[] { new TemplateVar { Name = "Customer" } });
                Assert.Equal("${Customer}", vars.Children.Single().Text);
            }

            var ds = new DatasetBase();
            // Each field's full name is prefixed with "order.", and that is what ToString prints.
            Func<string, DatasetField> field = name => new DatasetField(ds, new MetaDataElement(name, "order." + name, null, null, DbType.String, MetaDataElement.NODE_TYPE.COLUMN), false);
            // The three operations are printed joined by or: the decimal as 5, the string in
            // quotes, and the date quoted as year-month-day.
            var filter = new Filter(new[]
            {
                new Filter.Operation(field("qty"), FilterCondition.Condition.OPERATION.CP_GREATERTHAN, 5m),
                new Filter.Operation(field("customer"), FilterCondition.Condition.OPERATION.CP_STARTSWITH, "A"),
                new Filter.Operation(field("due"), FilterCondition.Condition.OPERATION.CP_LESSTHAN, new DateTime(2024, 2, 1))
            }, false);
            Assert.Equal("order.qty is greater than 5 or order.customer begins with 'A' or order.due is less than '2024-02-01'", filter.ToString());
            // A filter with no operations prints "all".
            Assert.Equal("all", new Filter().ToString());
            // GetOpCodeFromText maps the printed text of an operation back to its enum value.
            Assert.Equal(FilterCondition.Condition.OPERATION.CP_NOTLIKE, Filter.Operation.GetOpCodeFromText("not like"));
        }
    }
}
